/*
 * Plays the one-shot effects of a death: a ground decal, a sound, and a splat burst fired from the
 * effect pool at its root, optionally turned with that root and parented to it.
 */
using UnityEngine;

public class DeathEffect : MonoBehaviour
{
	public enum Direction
	{
		Local,
		World
	}

	public EffectPool splats;
	public Decal decal;
	public AudioEmitter sound;
	public bool attachSplats;
	public Transform decalSource;
	public Direction direction;

	public void CreateEffect (Vector3 velocity)
	{
		if (decal != null)
		{
			Vector3 decalPosition = decalSource == null ? splats.root.position : decalSource.position;
			DecalManager.SpawnDecalOnGround(decal, decalPosition);
		}
		if (sound != null)
		{
			sound.Emit();
		}
		if (splats.prototype != null)
		{
			Level level = Level.current;
			Vector3 position = splats.root.position;
			Quaternion rotation = Quaternion.identity;
			if (direction == Direction.Local)
			{
				rotation = splats.root.rotation;
			}
			// Splats default to the level's temporary root; with attachSplats they are parented to
			// the pool root instead and follow it.
			Transform parent = level.temporaryRoot;
			if (attachSplats)
			{
				parent = splats.root;
			}
			splats.TryFireAndCleanup(parent, position, rotation);
		}
	}
}
