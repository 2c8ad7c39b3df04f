using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shakes this transform about its rest position with any number of shakes at once, each fading
/// out linearly over its own duration; their strengths add up.
/// </summary>
public class MultiShake : MonoBehaviour
{
	private class Shake
	{
		public float strength;
		public float duration;
		public float remaining;
	}

	private List<Shake> shakes = new List<Shake>();
	private Vector3 restPosition;

	protected void Awake()
	{
		restPosition = transform.localPosition;
	}

	public void ApplyShake(float strength, float duration)
	{
		shakes.Add(new Shake { strength = strength, duration = duration, remaining = duration });
	}

	private float GetStrength()
	{
		float strength = 0f;
		foreach (Shake shake in shakes)
		{
			strength += shake.strength * shake.remaining / shake.duration;
		}
		return strength;
	}

	protected void LateUpdate()
	{
		foreach (Shake shake in shakes)
		{
			shake.remaining -= Time.deltaTime;
		}
		shakes.RemoveAll(shake => shake.remaining <= 0f);
		transform.localPosition = restPosition + Random.insideUnitSphere * GetStrength();
	}
}
