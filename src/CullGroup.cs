using UnityEngine;

/// <summary>
/// Fades a group out with distance: the factor is 1 up to fadeStart from the group and falls to 0
/// at fadeEnd. Example: start 20, end 30, at 25 the factor is 0.5.
/// </summary>
public class CullGroup : MonoBehaviour
{
	public float fadeStart = 20f;
	public float fadeEnd = 30f;

	public float ComputeCullingFactor(Vector3 origin)
	{
		float distance = Vector3.Distance(transform.position, origin);
		return 1f - Mathf.InverseLerp(fadeStart, fadeEnd, distance);
	}
}
