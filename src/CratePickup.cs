using UnityEngine;

/// <summary>
/// A crate that gives one pickup when opened: a resource crate draws an item of its resource from
/// the current difficulty, any other crate takes the level's next generic pickup. An opened crate
/// stays where it is and can't be opened again.
/// </summary>
public class CratePickup : Pickup
{
	/// <summary>
	/// Set by the PickupSpawner that placed the crate.
	/// </summary>
	public bool resource;
	public Transform contentAnchor;
	public Animator animator;
	public string openedParameter = "Opened";
	public AudioEmitter openSound;

	public override void Use(UserPlayer user)
	{
		spent = true;
		Pickup contentPrefab = resource
			? PlaySession.current.GetDifficultySetup().GetResourcePickupPrefab(resourceType, true)
			: Level.current.ExtractGenericPickup();
		Pickup content = Spawner.Spawn(contentPrefab, contentAnchor.position, contentAnchor.rotation, transform.parent);
		content.LaunchAtRandom();
		if (animator != null)
		{
			animator.SetBool(openedParameter, true);
		}
		if (openSound != null)
		{
			openSound.Emit();
		}
	}
}
