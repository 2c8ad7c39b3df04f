/*
 * Picks a homing target transform according to mode: the weapon's active marker, the owner's
 * cursor, or a sphere scan for the hittable target closest in angle to the given direction. The
 * activation sound plays only when a target is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SeekerCapability : MutationCapability
{
	public enum SeekerMode
	{
		DeviationScan = 0,
		WeaponMarker = 1,
		PlayerCursor = 2
	}

	public SeekerMode mode;

	public LayerMask scanLayersUser;

	public LayerMask scanLayersAi;

	public LayerMask scanBlockedLayers;

	public float scanRadius;

	public AnimationCurve strengthAcrossTime;

	public bool updateTargetContinuously;

	public AudioEmitter activateSound;

	public float rotationSpeed = 720f;

	public Transform FindTarget(Player owner, Weapon weapon, bool userOwned, Vector3 origin, Vector3 direction)
	{
		Transform target = null;
		switch (mode)
		{
		case SeekerMode.WeaponMarker:
		{
			WeaponItem weaponItem = weapon.GetWeaponItem();
			Effect marker = weaponItem.GetMarker();
			if (marker == null || !marker.isActiveAndEnabled)
			{
				target = null;
			}
			else
			{
				target = marker.transform;
			}
			break;
		}
		case SeekerMode.PlayerCursor:
			target = owner.cursor;
			break;
		case SeekerMode.DeviationScan:
		{
			LayerMask mask = (userOwned ? scanLayersUser : scanLayersAi);
			LayerMask blockMask = scanBlockedLayers;
			float distance = scanRadius;
			target = FindHomingTarget(origin, direction, mask, distance, blockMask);
			break;
		}
		}
		if ((bool)target && (bool)activateSound)
		{
			activateSound.Emit();
		}
		return target;
	}

	private static Transform FindHomingTarget(Vector3 origin, Vector3 direction, LayerMask mask, float distance, LayerMask blockMask)
	{
		Dictionary<Target, DamageUtil.Hit> hits = new Dictionary<Target, DamageUtil.Hit>();
		Collider[] colliders = Physics.OverlapSphere(origin, distance, mask);
		foreach (Collider collider in colliders)
		{
			if (!collider.enabled)
			{
				continue;
			}
			Vector3 contact = DamageUtil.ColliderContact(origin, collider);
			// The conditions short-circuit, so a hit is collected only for contacts inside the
			// radius with an unblocked ray; the continue changes nothing either way.
			if (Vector3.Distance(origin, contact) > distance || DamageUtil.IsRayBlocked(origin, contact, blockMask, collider) || DamageUtil.CollectHitTarget(hits, contact, collider, origin))
			{
				continue;
			}
		}
		if (hits.Count >= 1)
		{
			List<Target> normalTargets = new List<Target>();
			List<Target> priorityTargets = new List<Target>();
			foreach (Target target in hits.Keys)
			{
				(target.destructible.highPriority ? priorityTargets : normalTargets).Add(target);
			}
			// If any high-priority target is in range, normal targets are ignored, however much
			// better aligned they are.
			List<Target> targets = ((priorityTargets.Count <= 0) ? normalTargets : priorityTargets);
			return FindClosestByDeviation(origin, direction, targets, hits).transform;
		}
		return null;
	}

	private static T FindClosestByDeviation<T>(Vector3 origin, Vector3 direction, IEnumerable<T> targets, Dictionary<T, DamageUtil.Hit> hits)
	{
		// Starting at NaN makes the first comparison false, so the first target with a hit is
		// always taken; later targets replace it on an equal or smaller angle, so ties go to the
		// last one.
		float bestAngle = float.NaN;
		T result = default(T);
		foreach (T target in targets)
		{
			if (!hits.TryGetValue(target, out var hit))
			{
				continue;
			}
			float angle = Vector3.Angle(hit.point - origin, direction);
			if (!(angle > bestAngle))
			{
				bestAngle = angle;
				result = target;
			}
		}
		// If bestAngle is still NaN, no target had a hit and the default is returned.
		return float.IsNaN(bestAngle) ? default(T) : result;
	}
}
