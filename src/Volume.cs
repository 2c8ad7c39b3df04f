/*
 * Base for shapes that report whether a world point lies inside them.
 */
using UnityEngine;

public abstract class Volume : MonoBehaviour {
    public abstract bool ContainsPoint(Vector3 point);
}
