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
		Transform transform = null;
		switch (mode)
		{
		case SeekerMode.WeaponMarker:
		{
			WeaponItem weaponItem = weapon.GetWeaponItem();
			Effect marker = weaponItem.GetMarker();
			if (marker == null || !marker.isActiveAndEnabled)
			{
				transform = null;
			}
			else
			{
				transform = marker.transform;
			}
			break;
		}
		case SeekerMode.PlayerCursor:
			transform = owner.cursor;
			break;
		case SeekerMode.DeviationScan:
		{
			LayerMask mask = (userOwned ? scanLayersUser : scanLayersAi);
			LayerMask blockMask = scanBlockedLayers;
			float distance = scanRadius;
			transform = FindHomingTarget(origin, direction, mask, distance, blockMask);
			break;
		}
		}
		// The sound plays only when some target was found.
		if ((bool)transform && (bool)activateSound)
		{
			activateSound.Emit();
		}
		return transform;
	}

	private static Transform FindHomingTarget(Vector3 origin, Vector3 direction, LayerMask mask, float distance, LayerMask blockMask)
	{
		Dictionary<Target, DamageUtil.Hit> dictionary = new Dictionary<Target, DamageUtil.Hit>();
		Collider[] array = Physics.OverlapSphere(origin, distance, mask);
		foreach (Collider collider in array)
		{
			if (!collider.enabled)
			{
				continue;
			}
			Vector3 vector = DamageUtil.ColliderContact(origin, collider);
			// Colliders beyond the radius or behind blocking layers are skipped. The remaining
			// ones are collected into the dictionary by CollectHitTarget.
			if (Vector3.Distance(origin, vector) > distance || DamageUtil.IsRayBlocked(origin, vector, blockMask, collider) || DamageUtil.CollectHitTarget(dictionary, vector, collider, origin))
			{
				continue;
			}
		}
		if (dictionary.Count >= 1)
		{
			List<Target> list = new List<Target>();
			List<Target> list2 = new List<Target>();
			foreach (Target key in dictionary.Keys)
			{
				(key.destructible.highPriority ? list2 : list).Add(key);
			}
			// High-priority destructibles take precedence. The closest-angle choice considers them
			// alone whenever any are present.
			List<Target> targets = ((list2.Count <= 0) ? list : list2);
			return FindClosestByDeviation(origin, direction, targets, dictionary).transform;
		}
		return null;
	}

	private static T FindClosestByDeviation<T>(Vector3 origin, Vector3 direction, IEnumerable<T> targets, Dictionary<T, DamageUtil.Hit> hits)
	{
		// NaN starts as "none found". Comparing anything to NaN with > is false, so the first
		// angle is always taken, and ties go to the later target.
		float num = float.NaN;
		T result = default(T);
		foreach (T target in targets)
		{
			if (!hits.TryGetValue(target, out var value))
			{
				continue;
			}
			float num2 = Vector3.Angle(value.point - origin, direction);
			if (!(num2 > num))
			{
				num = num2;
				result = target;
			}
		}
		return float.IsNaN(num) ? default(T) : result;
	}
}
