using System.Collections.Generic;
using UnityEngine;

public class PowerNode : MonoBehaviour
{
	[Header("References")]
	/// <summary>
	/// Nodes where zaps can originate.
	/// </summary>
	public Transform[] targets;

	/// <summary>
	/// Colliders of the node itself.
	/// </summary>
	public List<Collider> colliders;

	/// <summary>
	/// Check if this node is available as a target for power balls.
	/// </summary>
	/// <returns></returns>
	public bool HasTarget()
	{
		foreach (var target in targets)
		{
			if (target != null)
			{
				return true;
			}
		}

		return false;
	}
}
