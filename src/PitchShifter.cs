using UnityEngine;
using MeltaRa.Utillities;

/// <summary>
/// Simple class to randomize the pitch of an attached audio clip
/// </summary>
public class PitchShifter : MonoBehaviour 
{
	public Range pitchRange;
	public AudioSource src;
	
	
	// Use this for initialization
	void Start ()
	{
		// Chosen once at start; later changes to pitchRange have no effect.
		src.pitch = Random.Range(pitchRange.Min,pitchRange.Max);
	}
	
}
