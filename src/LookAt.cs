using UnityEngine;

/// <summary>
/// Turns this transform (a hand) so that its source (the held item's aim point) faces a given
/// rotation, blended with the hand's rest rotation by how much the hand is aiming.
/// </summary>
public class LookAt : MonoBehaviour
{
	public Transform source;

	/// <summary>
	/// Without a source the hand itself is the source.
	/// </summary>
	public Transform GetSource()
	{
		return source != null ? source : transform;
	}

	/// <summary>
	/// The source's offset from this transform is taken out, so the source, not the hand, ends up
	/// facing the rotation. Aiming 0 leaves the rest rotation, 1 faces the rotation fully.
	/// </summary>
	public void RotateTowardsRotation(Quaternion rest, Quaternion rotation, float aiming)
	{
		Quaternion sourceOffset = Quaternion.Inverse(transform.rotation) * GetSource().rotation;
		Quaternion aimed = rotation * Quaternion.Inverse(sourceOffset);
		transform.rotation = Quaternion.Slerp(rest, aimed, aiming);
	}
}
