using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class QuarantineZone : MonoBehaviour
{
	/// <summary>
	/// Objects that shoudl have been quarentined before complete.
	/// </summary>
	public GameObject[] quarentinedObjects;

	public Spawner[] quarentinedSpawner;

	/// <summary>
	/// Volumes where AI should all be dead to complete quarentine.
	/// </summary>
	public Volume[] quarentinedVolumes;

	/// <summary>
	/// Animation to play when quarentine is completed.
	/// </summary>
	public Animation completionAnimation;
	public AudioEmitter completionSound;

	/// <summary>
	/// Visual representations to turn on.
	/// </summary>
	public Animator[] animatorsTurnedOn;

	/// <summary>
	/// Visual representations to turn off.
	/// </summary>
	public Animator[] animatorsTurnedOff;

	/// <summary>
	/// Variable that tells which state to use.
	/// </summary>
	public string animatorStateName = "State";
	
	/// <summary>
	/// Called every frame.
	/// </summary>
	public void Update()
	{
		// Checked every frame until the zone is clear. The completion fires once because the
		// component then disables itself.
		bool quarentineOver = IsQuarentineOver();

		if (quarentineOver)
		{
			// switch objects
			foreach (var animator in animatorsTurnedOn)
			{
				animator.SetBool(animatorStateName, true);
			}
			foreach (var animator in animatorsTurnedOff)
			{
				animator.SetBool(animatorStateName, false);
			}

			if (completionAnimation != null)
			{
				completionAnimation.Play();
			}
			if (completionSound != null)
			{
				completionSound.Emit();
			}

			enabled = false;
		}
	}

	/// <summary>
	/// Check if quarentine is over.
	/// </summary>
	/// <returns></returns>
	bool IsQuarentineOver()
	{
		// check quarentined colliders
		foreach (var entry in quarentinedObjects)
		{
			// Destroyed Unity objects compare equal to null, so an entry counts as cleared once it
			// is destroyed.
			if (entry != null)
			{
				return false;
			}
		}

		// check spawners
		foreach (var spawner in quarentinedSpawner)
		{
			var objects = spawner.GetSpawned();
			foreach (var obj in objects)
			{
				if (obj != null)
				{
					return false;
				}
			}
		}

		// check AI
		var enemies = Level.current.GetEnemies();
		// Any living enemy inside any listed volume holds completion back. With no volumes, only
		// objects and spawners count.
		foreach (var enemy in enemies)
		{
			var point = enemy.transform.position;

			foreach (var volume in quarentinedVolumes)
			{
				if (volume.ContainsPoint(point))
				{
					return false;
				}
			}
		}

		// no conflicts, return true
		return true;
	}
}
