using UnityEngine;

/// <summary>
/// The user's body, which carries the equipment. On death it drops as a ragdoll and stays where it
/// fell.
/// </summary>
public class UserBody : PlayerBody
{
	[Header("User Components")]
	public Animator animator;
	public Transform infoTarget;
	public Equipment equipment;

	private bool dead;

	/// <summary>
	/// Only the first call has effect. The ragdoll takes over with the velocity the user had.
	/// </summary>
	public void Kill(Vector3 velocity)
	{
		if (dead)
		{
			return;
		}
		dead = true;
		foreach (GameObject destroyed in destroyOnDeath)
		{
			Destroy(destroyed);
		}
		StopElectrified();
		animator.enabled = false;
		ragdoll.SetRagdollActive(true);
		ragdoll.InheritVelocity(velocity);
	}

	/// <summary>
	/// When the game is over every user's body lies down, also one whose user was not killed.
	/// </summary>
	public void OnGameOver()
	{
		Kill(Vector3.zero);
	}
}
