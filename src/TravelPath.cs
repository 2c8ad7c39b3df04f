/*
 * A drawn path between two area buttons, made of line segments and node images. SetColor recolors
 * them together with both end buttons' node icons, and a gizmo line is drawn in the editor while
 * the path is selected.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;



public class TravelNode : MonoBehaviour
{
    public Image image;
    public GridPoint gridPoint;
}


/// <summary>
/// Path that connects different area buttons.
/// </summary>
public class TravelPath : MonoBehaviour
{
    public AreaButton from;
    public AreaButton to;
    public UILine[] lines;
    public TravelNode[] nodes;

    public void SetColor(Color color)
    {
        foreach (UILine line in lines)
        {
            line.image.color = color;
        }

        foreach (TravelNode node in nodes)
        {
            node.image.color = color;
        }

        from.nodeIcon.color = color;
        to.nodeIcon.color = color;
    }

    protected void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1, 1, 1, 0.5f);

        // No gizmo is drawn until both ends are assigned.
        if (from == null)
        {
            return;
        }

        if (to == null)
        {
            return;
        }

        Vector3 fromPosition = from.transform.position;
        Vector3 toPosition = to.transform.position;
        Gizmos.DrawLine(fromPosition, toPosition);
    }
}
