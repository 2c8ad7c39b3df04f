/*
 * While enabled, registers itself with the current level and answers point tests through its
 * Volume.
 */
using UnityEngine;

public class ReachableVolume : MonoBehaviour {
	
	public bool inside;
	public Volume volume;
	
	public bool ContainsPoint(Vector3 point) {
		return volume.ContainsPoint( point );
	}

	public void OnEnable() {
		Level.current.AddReachableVolume( this );
	}

	public void OnDisable() {
		Level.current.RemoveReachableVolume( this );
	}
}
