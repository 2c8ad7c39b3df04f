using UnityEngine;

/// <summary>
/// Looks below the feet for ground, and tells sand from other ground by its layers.
/// </summary>
public class PlayerFeet : MonoBehaviour
{
	public LayerMask groundLayers;
	public LayerMask sandLayers;

	/// <summary>
	/// Ground within this distance below the feet counts as standing on it.
	/// </summary>
	public float groundDistance = 0.2f;

	/// <summary>
	/// The ray starts this far above the feet, so ground the feet sink into is still found.
	/// </summary>
	public float castHeight = 0.5f;

	public bool CastBelow(float distance, LayerMask layers)
	{
		Vector3 origin = transform.position + Vector3.up * castHeight;
		return Physics.Raycast(origin, Vector3.down, castHeight + distance, layers);
	}

	public bool IsOnGround()
	{
		return CastBelow(groundDistance, groundLayers);
	}

	public bool IsOnSand()
	{
		return CastBelow(groundDistance, sandLayers);
	}
}
