using UnityEngine;

/// <summary>
/// The pod a run arrives in. Where it comes down is logged, so later runs find it lying there.
/// </summary>
public class CrashPod : MonoBehaviour
{
	protected void Start()
	{
		GameSession.current.persistency.OnPodCrashed(this);
	}
}
