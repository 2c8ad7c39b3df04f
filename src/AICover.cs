/*
 * Marks a cover spot whose shield is a set of colliders, and picks cover for an AI. Each enabled
 * instance registers itself with Level.current and unregisters when disabled. GetCover keeps the
 * registered covers within range and sorts them nearest first. It rejects any cover that lies
 * toward a user or does not shield the cover from that user. It also rejects any cover whose line
 * from the origin hits something other than its own occluders. It returns the first cover left, or
 * null, and draws a colored debug line for each cover it checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class AICover : MonoBehaviour
{
    /// <summary>
    /// The colliders that count as this cover's shield. Occludes raycasts only against these, and
    /// IsOccludedByAnythingElse accepts a linecast hit on any of them.
    /// </summary>
    public List<Collider> occluders;

    protected void Awake()
    {
        foreach (var occluder in occluders)
        {
            if (occluder == null)
            {
                Debug.LogError("AICover had null occluder", this);
            }
        }
    }

    public void OnEnable()
    {
        // Needs Level.current to exist whenever the component is enabled; pairs with the removal
        // in OnDisable.
        Level.current.AddAICover(this);
    }

    public void OnDisable()
    {
        Level.current.RemoveAICover(this);
    }

    /// <summary>
    /// Example: covers at 3 and 8 units with maxDistance 5; only the 3-unit one is ever considered.
    /// The distance test is inclusive, so a cover at exactly maxDistance is kept.
    /// </summary>
    public static AICover GetCover(IEnumerable<AICover> covers, Vector3 origin, float maxDistance, LayerMask occlusionlayers)
    {
        // Get the closest covers
        var closestByDistance = new List<KeyValuePair<AICover, float>>();
        foreach (var cover in covers)
        {
            var destination = cover.transform.position;
            var distance = Vector3.Distance(origin, destination);
            if (distance <= maxDistance)
            {
                closestByDistance.Add(new KeyValuePair<AICover, float>(cover, distance));
            }
            else
            {
                Debug.DrawLine(origin, destination, Color.grey, 3.0f);
            }
        }
        // Sorts by ascending distance, so the first cover that passes every check is the nearest
        // valid one.
        closestByDistance.Sort((c1, c2) => c1.Value.CompareTo(c2.Value));

        // Find the first cover that isn't behind a wall, isn't behind us, and isn't behind/in front of any players
        foreach (var kvp in closestByDistance)
        {
            var cover = kvp.Key;
            var destination = cover.transform.position;
            // User checks run before the geometry linecast. A cover rejected here gets no line
            // from this loop because IsCoverInvalidatedByUsers draws its own red or blue line.
            if (IsCoverInvalidatedByUsers(cover, origin, destination))
            {
                // Skip
            }
            else if (cover.IsOccludedByAnythingElse(origin, occlusionlayers))
            {
                Debug.DrawLine(origin, destination, Color.yellow, 3.0f);
            }
            else
            {
                Debug.DrawLine(origin, destination, Color.green, 3.0f);
                return cover;
            }
        }

        // No cover found
        return null;
    }

    #region Check if the cover is invalidated by any player

    /// <summary>
    /// Any single user is enough to reject a cover. A red line means the cover lies toward that
    /// user; a blue line means its occluders don't block that user. With no users, nothing is
    /// rejected.
    /// </summary>
    static bool IsCoverInvalidatedByUsers(AICover cover, Vector3 origin, Vector3 destination)
    {
        foreach (var user in Level.current.users)
        {
            var usPosition = user.transform.position;
            if (cover.InSameGeneralDirection(origin, usPosition))
            {
                Debug.DrawLine(origin, destination, Color.red, 3.0f);
                return true;
            }
            if (!cover.Occludes(usPosition))
            {
                Debug.DrawLine(origin, destination, Color.blue, 3.0f);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the direction from origin to destination with the direction from origin to this
    /// cover. Example: user straight ahead and cover 30 degrees off gives 30 &lt; 45, so true.
    /// </summary>
    bool InSameGeneralDirection(Vector3 origin, Vector3 destination)
    {
        var enemyToOther = destination - origin;
        var enemyToCover = transform.position - origin;
        var angle = Vector3.Angle(enemyToOther, enemyToCover);
        return angle < 45.0f;
    }

    #endregion

    /// <summary>
    /// Linecasts from origin to this cover's position. Hitting one of the cover's own occluders is
    /// expected and still counts as clear; any other hit on the given layers means blocked. No hit
    /// means not occluded.
    /// </summary>
    bool IsOccludedByAnythingElse(Vector3 origin, LayerMask occlusionlayers)
    {
        RaycastHit s2cHit;
        if (Physics.Linecast(origin, transform.position, out s2cHit, occlusionlayers))
        {
            var hitCollider = s2cHit.collider;
            return !occluders.Contains(hitCollider);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The ray starts at the cover and is capped at the distance to the destination, so an occluder
    /// beyond the user doesn't count. Null occluders are logged and skipped. The first occluder hit
    /// returns true.
    /// </summary>
    bool Occludes(Vector3 destination)
    {
        var position = transform.position;
        var toDestination = destination - position;
        var direction = toDestination.normalized;
        var distance = toDestination.magnitude;
        var ray = new Ray(position, direction);
        foreach (var occluder in occluders)
        {
            RaycastHit hit;
            if (occluder == null)
            {
                Debug.LogError("AICover had null occluder", this);
            }
            else if (occluder.Raycast(ray, out hit, distance))
            {
                return true;
            }
        }
        return false;
    }
}
