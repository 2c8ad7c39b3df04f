using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The user's marker on the world map. A trip moves it along the path's nodes to the destination
/// in travelDuration seconds of real time (the map is shown in a paused dialog), then tells the map.
/// </summary>
public class UserIcon : MonoBehaviour
{
    public WorldMap map;
    public Animator iconAnimator;
    public NemesisIcon nemesisIcon;
    public float travelDuration = 1.5f;

    public void MoveTo(Vector3 position)
    {
        transform.position = position;
    }

    public void StartTravelAnimation(AreaButton from, AreaButton to, TravelPath path)
    {
        var points = new List<Vector3>();
        points.Add(from.transform.position);
        foreach (TravelNode node in path.nodes)
        {
            points.Add(node.transform.position);
        }
        points.Add(to.transform.position);

        StartCoroutine(Travel(points));
    }

    /// <summary>
    /// Moves at an even speed over the whole route, whatever the lengths of its legs.
    /// </summary>
    private IEnumerator Travel(List<Vector3> points)
    {
        float total = 0f;
        for (int i = 1; i < points.Count; i++)
        {
            total += Vector3.Distance(points[i - 1], points[i]);
        }

        float elapsed = 0f;
        while (elapsed < travelDuration)
        {
            MoveTo(PointAlong(points, total * elapsed / travelDuration));
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }
        MoveTo(points[points.Count - 1]);

        map.CompletedTravelAnimation();
    }

    private static Vector3 PointAlong(List<Vector3> points, float distance)
    {
        for (int i = 1; i < points.Count; i++)
        {
            float leg = Vector3.Distance(points[i - 1], points[i]);
            if (distance <= leg && leg > 0f)
            {
                return Vector3.Lerp(points[i - 1], points[i], distance / leg);
            }
            distance -= leg;
        }
        return points[points.Count - 1];
    }
}
