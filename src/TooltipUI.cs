using UnityEngine;

/// <summary>
/// A tooltip panel that is either pinned at a position or, while attachedToMouse, follows the mouse
/// in the plane of its canvas.
/// </summary>
public class TooltipUI : MonoBehaviour
{
    public bool attachedToMouse;

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void ActivateAtMouse()
    {
        gameObject.SetActive(true);
        attachedToMouse = true;
        FollowMouse();
    }

    public void ActivateAtPosition(Vector3 position)
    {
        gameObject.SetActive(true);
        attachedToMouse = false;
        transform.position = position;
    }

    protected void LateUpdate()
    {
        if (attachedToMouse)
        {
            FollowMouse();
        }
    }

    private void FollowMouse()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        Vector3 worldPoint;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform)transform, Input.mousePosition, canvas.worldCamera, out worldPoint))
        {
            transform.position = worldPoint;
        }
    }
}
