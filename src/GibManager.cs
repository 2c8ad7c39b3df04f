using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Swaps an intact ragdoll for separate gib parts once its destructible health runs out.
/// </summary>
public class GibManager : MonoBehaviour 
{
	[Header("Components")]
	public CharacterRagdoll ragdoll;					// the ragdoll that is split into gibparts
	public CharacterGibpart[] gibParts;					// the parts of the ragdoll
	public GameObject[] destroyOnGib;					// gameobjects that will be destroyed when gibbing
	
	[Header("Damage Effects")]
	public DamageEffect damageEffect; 					// only created when character is alive
	public DamageEffect[] orderedDamageEffects;

	[Header("Gib Effects")]
	public EffectPool gibSpawnedSplats; 				// decals that are spawned when character is gibbed
	public Decal gibSpawnedDecal; 						// decals spawned on the ground

	[Header("Settings")]
	public float ragdollHealth = 50;					// while the ragdoll is destructible

	private Transform root;								// a fake body anchor, used as parent for the gib parts. 
	private Dictionary<CharacterGibpart, Transform> gibAnchors;		// Remembers the gibparts' original anchors

	public delegate void GibEvent();
	public event GibEvent onGibbed;

	public void Initialize(Transform root) 
	{
		// Destroyed on gibbing; its parent becomes the parent of the gib parts.
		this.root = root;
		gibAnchors = new Dictionary<CharacterGibpart, Transform>();
		Transform temporaryRoot = Level.current.temporaryRoot;
		foreach (CharacterGibpart gibpart in gibParts)
		{
			// Throws if the same gib part is listed twice.
			gibAnchors.Add(gibpart, gibpart.transform.parent); // Remember the anchors
			// Local pose is kept (false), so the part sits at the same local offset once moved
			// back to its anchor.
			gibpart.transform.SetParent(temporaryRoot, false); // Move gibparts to a place where they will be hidden
			gibpart.gameObject.SetActive(false); // Hide and disable
		}
	}

	
	public Destructible MakeDestructible(Team team) 
	{
		Destructible destructible = ragdoll.MakeDestructible(root.gameObject, ragdollHealth, team);
		destructible.onDamaged += HandleRagdollDamage;
		return destructible;
	}

	// Applies multiple damage effects and checks if it should gib
	protected void HandleRagdollDamage(Destructible victim, DamageInfo info, float absorbed)
	{
		if (damageEffect != null)
		{
			damageEffect.EvaluateDamage(info, absorbed);
		}

		// Only the first effect in order that reports a hit fires; later ones are skipped.
		foreach (var specificEffect in orderedDamageEffects)
		{
			if (specificEffect.EvaluateDamage(info, absorbed))
			{
				break;
			}
		}

		// Check if the ragdoll died
		if (absorbed > 0 && !ragdoll.IsAlive())
		{
			SplitIntoGibParts();
		}
	}

	// Disables the ragdoll body, and replaces it with separate gib parts.
	public void SplitIntoGibParts()
	{
		SpawnGibEffects();
		
		// First remove all parent collision damages, since the gibparts will receive them too
		foreach (Rigidbody body in ragdoll.bodies)
		{
			Destroy(body.GetComponent<CollisionDamage>());
		}

		// Then move the ragdoll parts to child parts
		foreach (KeyValuePair<CharacterGibpart, Transform> pair in gibAnchors)
		{
			var gibpart = pair.Key;
			var originalAnchor = pair.Value;

			// Back under the original anchor before activation, so each part starts where its limb
			// was.
			gibpart.transform.SetParent(originalAnchor, false);
			gibpart.Initialize(root.parent);
		}

		// Ragdoll is disabled before the parts are activated so the two sets of colliders are
		// never live together.
		ragdoll.SetRagdollActive(false);
		
		// Activate gibs
		foreach (var gibpart in gibParts)
		{
			gibpart.gameObject.SetActive(true);
		}
		
		ragdoll.DestroyRagdoll();

		foreach (GameObject go in destroyOnGib)
		{
			Destroy(go);
		}

		// Listeners run after the root is destroyed; Unity destroys it at the end of the frame, so
		// it still exists during the callback.
		Destroy(root.gameObject);

		if (onGibbed != null)
		{
			onGibbed();
		}
	}

	// Spawns decals, effects etc. when is gibbed
	private void SpawnGibEffects() 
	{
		Transform possibleGround = Level.current.temporaryRoot;
		gibSpawnedSplats.TryFireAndCleanup(possibleGround);

		// Gib somewhere
		if (gibSpawnedDecal != null) 
		{
			// The decal goes where the splat pool's root is, not where the body was.
			Vector3 location = gibSpawnedSplats.root.position;
			DecalManager.SpawnDecalOnGround(gibSpawnedDecal, location);
		}
	}

	public void SetCollisionDamageMultiplier(float multiplier) 
	{
		foreach (var gibpart in gibParts)
		{
			gibpart.SetCollisionDamageMultiplier(multiplier);
		}
	}

	// Distributes a certain mass among all gib parts, in proportion to their current mass
	public void SetTotalMass(float mass) 
	{
		float currentMass = 0;
		foreach (var gibpart in gibParts)
		{
			currentMass += gibpart.body.mass;
		}

		foreach (var gibpart in gibParts)
		{
			float percentage = gibpart.body.mass / currentMass;
			gibpart.body.mass = percentage * mass;
		}
	}
}
