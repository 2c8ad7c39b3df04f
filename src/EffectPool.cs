/*
 * Pools Effect instances and fires them at a position, a direction, a rotation or a transform.
 * When an ObjectPoolController is current, the queue comes from its shared effect pools keyed by
 * prototype, and its transform is the root. Otherwise the base pool's own queue and root apply.
 * The cleanup variants set Deactivate as the effect's expire handler, so an expired effect is
 * offered back to the pool. If the offer is refused, the effect is destroyed. When no prototype is
 * set, the TryFireAndCleanup overloads do nothing, and those that return a value return null.
 */
using System.Collections.Generic;
using SandWorld.Util;
using UnityEngine;

[System.Serializable]
public class EffectPool : ObjectPool<Effect>
{
	public override Queue<Effect> GetPool ()
	{
		ObjectPoolController controller = ObjectPoolController.current;

		//no controller? use standard pool handling
		if (controller == null)
			return base.GetPool ();
		
		//delegate pool handling to controller
		return controller.effectPools.GetPool (prototype);
	}

	public override Transform GetRoot ()
	{
		ObjectPoolController controller = ObjectPoolController.current;

		//no controller? use local component hierarchy
		if (controller == null)
			return base.GetRoot ();

		//use the controller's hierarchy
		return controller.transform;
	}

	/// <summary>
	/// The effect is placed in world space before it is reparented. Unity's parent setter keeps the
	/// world pose, so the effect stays at origin and then follows parent. Without autoCleanup, the
	/// effect keeps whatever handler the pooled object already has.
	/// </summary>
	public Effect Fire (Transform parent, Vector3 origin, Quaternion rotation, bool autoCleanup = false)
	{
		Effect fx = GetObject ();
		fx.Fire (origin, rotation);
		fx.transform.parent = parent;

		if (autoCleanup)
			fx.expireHandler = Deactivate;

		return fx;
	}

	public Effect Fire (Transform parent, Transform reference, bool autoCleanup = false)
	{
		return Fire (parent, reference.position, reference.rotation, autoCleanup);
	}

	/// <summary>
	/// LookRotation aligns the effect's forward axis with direction.
	/// </summary>
	public Effect Fire (Transform parent, Vector3 origin, Vector3 direction, bool autoCleanup = false)
	{
		return Fire (parent, origin, Quaternion.LookRotation (direction), autoCleanup);
	}

	public Effect Fire (Transform parent, Vector3 origin, bool autoCleanup = false)
	{
		return Fire (parent, origin, Quaternion.identity, autoCleanup);
	}

	/// <summary>
	/// Serves as the expire handler. If the pool refuses the object, nothing else holds it, so it
	/// is destroyed.
	/// </summary>
	public void Deactivate (Effect fx)
	{
		bool pooled = OfferObject (fx);

		if (!pooled)
			Object.Destroy (fx.gameObject);
	}

	public void TryFireAndCleanup ()
	{
		if (prototype != null)
			FireAndCleanup ();
	}

	public void TryFireAndCleanup (Transform anchor)
	{
		if (prototype != null)
			FireAndCleanup (anchor);
	}

	public void TryFireAndCleanup (Transform anchor, Transform reference)
	{
		if (prototype != null)
			Fire (anchor, reference, true);
	}

	/// <summary>
	/// Fire(root) snaps the effect to root's position and rotation with unit local scale.
	/// </summary>
	public Effect FireAndCleanup ()
	{
		Effect fx = GetObject ();
		fx.expireHandler = Deactivate;
		fx.Fire (root);
		fx.transform.parent = root;
		return fx;
	}

	public Effect FireAndCleanup (Transform anchor)
	{
		Effect fx = GetObject ();
		fx.expireHandler = Deactivate;
		fx.Fire (root);
		fx.transform.parent = anchor;
		return fx;
	}

	public Effect TryFireAndCleanup (Vector3 origin)
	{
		if (prototype == null)
			return null;

		return FireAndCleanup (root, origin);
	}

	public Effect TryFireAndCleanup (Vector3 origin, Vector3 direction)
	{
		if (prototype == null)
			return null;

		return FireAndCleanup (root, origin, direction);
	}

	public Effect TryFireAndCleanup (Vector3 origin, Quaternion rotation)
	{
		if (prototype == null)
			return null;

		return FireAndCleanup (root, origin, rotation);
	}

	public Effect TryFireAndCleanup (Transform parent, Vector3 origin, Vector3 direction)
	{
		if (prototype == null)
			return null;

		return FireAndCleanup (parent, origin, direction);
	}

	public Effect TryFireAndCleanup (Transform parent, Vector3 origin, Quaternion rotation)
	{
		if (prototype == null)
			return null;

		return FireAndCleanup (parent, origin, rotation);
	}

	public Effect TryFireAndCleanup (Transform parent, Vector3 origin)
	{
		if (prototype == null)
			return null;

		return FireAndCleanup (parent, origin);
	}

	public Effect FireAndCleanup (Transform parent, Vector3 origin)
	{
		Effect fx = GetObject ();
		fx.expireHandler = Deactivate;
		fx.Fire (origin);
		fx.transform.parent = parent;
		return fx;
	}

	public Effect FireAndCleanup (Transform parent, Vector3 origin, Vector3 direction)
	{
		Effect fx = GetObject ();
		fx.expireHandler = Deactivate;
		fx.Fire (origin, Quaternion.LookRotation (direction));
		fx.transform.parent = parent;
		return fx;
	}

	public Effect FireAndCleanup (Transform parent, Vector3 origin, Quaternion rotation)
	{
		Effect fx = GetObject ();
		fx.expireHandler = Deactivate;
		fx.Fire (origin, rotation);
		fx.transform.parent = parent;
		return fx;
	}
}
