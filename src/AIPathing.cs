/*
 * Drives an AIPlayer along paths from a Pathfinding Seeker. SeekTo, TrySeekTo and
 * WanderToNewDestination request a path. The seeker then calls OnPathComplete, which stores the
 * path and chooses a starting waypoint, or reports the failure to the behaviour. Each
 * UpdatePathing call advances past nearby waypoints and sets movement toward the current one.
 * pathCooldown, counted down in Update, throttles requests made through TrySeekTo.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.Serialization;

public class AIPathing : MonoBehaviour
{
    public AIPlayer player;
    public Seeker seeker;
	[FormerlySerializedAs("defaultDistanceModifier")]
	public AnimationCurve distanceModifier;
    private Path path;
    public Transform cursor;
    public LayerMask wanderRayHitMask;
    public float wanderDistanceMin = 2.0f;
    public float wanderDistanceMax = 10.0f;
	public float wanderRayElevation = 1.0f;
    public float wanderWallDistance = 1.0f;
    /// <summary>
    /// Horizontal radius within which a waypoint counts as reached.
    /// </summary>
    public float nextWaypointDistance = 3.0f;
    public float minPathDelay = 0.25f;
    private int waypointIndex;
    private float pathCooldown;

    protected void Start()
    {
        // A random initial cooldown spreads the first requests of AIs started together over
        // different frames.
        this.pathCooldown = Random.Range(0.0f, this.minPathDelay);
    }

    public void OnPathComplete(Path newPath)
    {
        // On error the previous path and waypoint index are kept.
        if (newPath.error == false)
        {
            this.path = newPath;
            this.waypointIndex = 0;
            this.SkipToFurthestWaypoint();
        }
        else
        {
            this.player.behaviour.OnPathingFailed(newPath.errorLog);
        }
    }

    protected void Update()
    {
        this.pathCooldown -= Time.deltaTime;
    }

    #region For users

    public bool HasReachedDestination(float reachDistance)
    {
        if (this.path == null)
        {
            return false;
        }

        // Assumes vectorPath is non-empty; height is ignored in the distance.
        int lastWaypointIndex = this.path.vectorPath.Count - 1;
        var pos = this.transform.position;
        var destination = this.path.vectorPath[lastWaypointIndex];
        var delta = destination - pos;
        delta.y = 0.0f;
        var distance = delta.magnitude;
        return distance < reachDistance;
    }

    public void UpdatePathing(float multiplier)
    {
        if (this.path == null)
        {
            return;
        }

        // Skipping runs before moving, so the move direction always targets the first waypoint
        // still outside the radius.
        this.TrySkipWaypoints();
        this.MoveTowardsWaypoint(multiplier);
    }

    void MoveTowardsWaypoint(float multiplier)
    {
        var delta = this.HorizontalDisplacementToWaypoint();
        var dir = delta.normalized;
        var amount = this.ComputeMoveFactor();
        var move = dir * amount;
        this.player.movement.SetMove(move * multiplier);
    }

    Vector3 HorizontalDisplacementTo(Vector3 waypoint)
    {
        var pos = this.transform.position;
        var delta = waypoint - pos;
        return new Vector3(delta.x, 0.0f, delta.z);
    }

    Vector3 HorizontalDisplacementToWaypoint()
    {
        var waypoint = this.path.vectorPath[this.waypointIndex];
        return this.HorizontalDisplacementTo(waypoint);
    }

    /// <summary>
    /// Walks forward from the current index and advances past each consecutive waypoint within the
    /// radius, stopping at the first one farther out. It never goes past the last index. Example:
    /// waypoints 1, 2 and 5 units away with radius 3, starting at 0, gives index 2.
    /// </summary>
    void TrySkipWaypoints()
    {
        for (int i = this.waypointIndex; i < this.path.vectorPath.Count - 1; ++i)
        {
            var waypoint = this.path.vectorPath[i];
            var delta = this.HorizontalDisplacementTo(waypoint);
            var distance = delta.magnitude;
            if (distance > this.nextWaypointDistance)
            {
                break;
            }
            this.waypointIndex = i + 1;
        }
    }

    /// <summary>
    /// Searches backward from the second-to-last waypoint for the furthest one within the radius
    /// and targets the one after it. This keeps a fresh path from leading back to points near the
    /// start. Example: 5 waypoints with index 2 in range gives index 3. If none is in range, the
    /// index stays 0.
    /// </summary>
    void SkipToFurthestWaypoint()
    {
        for (int i = this.path.vectorPath.Count - 2; i >= this.waypointIndex; --i)
        {
            var waypoint = this.path.vectorPath[i];
            var delta = this.HorizontalDisplacementTo(waypoint);
            var distance = delta.magnitude;
            if (distance > this.nextWaypointDistance)
            {
                continue;
            }
            this.waypointIndex = i + 1;
            break;
        }
    }

    float ComputeMoveFactor()
    {
        int waypointCount = this.path.vectorPath.Count;
        var destination = this.path.vectorPath[waypointCount - 1];
        var pos = this.transform.position;
        var delta = destination - pos;
        delta.y = 0.0f;
        var distance = delta.magnitude;
        return this.distanceModifier.Evaluate(distance);
    }

    #endregion

    #region Update Path

    public void UpdatePath(Vector3 destination, bool updateCursor)
    {
        this.TrySeekTo(destination, updateCursor, false);
    }

    Vector3 ComputeNewDestination()
    {
        // A random point on a flat ring between the min and max distance around this object.
        var distance = Random.Range(this.wanderDistanceMin, this.wanderDistanceMax);
        var angle = Random.Range(0.0f, 360.0f);
        var x = Mathf.Sin(angle * Mathf.Deg2Rad) * distance;
        var z = Mathf.Cos(angle * Mathf.Deg2Rad) * distance;
        var delta = new Vector3(x, 0.0f, z);
        var pos = this.transform.position;
        return pos + delta;
    }

    public void WanderToNewDestination(bool updateCursor)
    {
        var origin = this.player.transform.position;
        var destination = this.ComputeNewDestination();
        var delta = destination - origin;
        var direction = delta.normalized;
        var distance = delta.magnitude;
		
        // The ray is raised by wanderRayElevation. If it hits within the distance plus padding,
        // the destination is pulled back to wanderWallDistance before the hit and lowered again.
        // Example: distance 6, padding 1, hit at 4 gives a destination 3 units along the ray.
        var heightOffset = Vector3.up * this.wanderRayElevation;
        var ray = new Ray(origin + heightOffset, direction);
        float distanceWithPadding = distance + this.wanderWallDistance;
        var mask = this.wanderRayHitMask;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, distanceWithPadding, mask))
        {
            var newDistance = hit.distance - this.wanderWallDistance;
            destination = ray.GetPoint(newDistance) - heightOffset;
        }

        // Bypasses the cooldown and seeker-busy checks and clears the current path.
        this.SeekTo(destination, updateCursor, true);
    }

    void TrySeekTo(Vector3 destination, bool updateCursor, bool clearPath)
    {
        // Requests are dropped silently while cooling down or while the seeker is busy; the
        // current path stays in use.
        if (this.pathCooldown > 0.0f)
        {
            return;
        }

        if (this.seeker.IsDone() == false)
        {
            return;
        }

        this.SeekTo(destination, updateCursor, clearPath);
    }

    public void SeekTo(Vector3 destination, bool updateCursor, bool clearPath)
    {
        if (updateCursor)
        {
            this.SetCursor(destination);
        }

        if (clearPath)
        {
            // With the path null, UpdatePathing does nothing and HasReachedDestination returns
            // false until OnPathComplete delivers a path.
            this.path = null;
        }

        var origin = this.transform.position;
        this.seeker.StartPath(origin, destination, this.OnPathComplete);
        // Restarts the throttle that TrySeekTo checks.
        this.pathCooldown = this.minPathDelay;
    }

    public void SetCursor(Vector3 destination)
    {
        this.cursor.position = destination;
    }

    #endregion

    /// <summary>
    /// The gray line goes to the final point and the white line to the current waypoint.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (this.path != null)
        {
            var lastIndex = this.path.vectorPath.Count - 1;
            var last = this.path.vectorPath[lastIndex];
            Gizmos.color = Color.gray;
            Gizmos.DrawLine(this.transform.position, last);

            var waypoint = this.path.vectorPath[this.waypointIndex];
            Gizmos.color = Color.white;
            Gizmos.DrawLine(this.transform.position, waypoint);
        }
    }
}
