using System;
using UnityEngine;

/// <summary>
/// A capability that may need a mutation. With mutation NONE it serves any owner; otherwise only a
/// user who has the mutation, and using it spends the mutation (starting its cooldown).
/// </summary>
[Serializable]
public class MutationCapability : Capability
{
	public MutationType mutation = MutationType.NONE;

	public bool TryUseCapability(Player owner)
	{
		return TryUseCapability(supported, mutation, owner);
	}

	/// <summary>
	/// Whether using it now would succeed, without spending anything.
	/// </summary>
	public bool IsCapabilityReady(Player owner)
	{
		if (!supported)
		{
			return false;
		}
		if (mutation == MutationType.NONE)
		{
			return true;
		}
		UserPlayer user = owner as UserPlayer;
		return user != null && user.mutations.IsMutationReady(mutation);
	}

	/// <summary>
	/// Whether the owner has the capability at all, ready or on cooldown.
	/// </summary>
	public bool HasCapability(Player owner)
	{
		if (!supported)
		{
			return false;
		}
		if (mutation == MutationType.NONE)
		{
			return true;
		}
		UserPlayer user = owner as UserPlayer;
		return user != null && user.mutations.HasMutation(mutation);
	}

	protected static bool MatchesLayer(GameObject gameObject, LayerMask layers)
	{
		return (layers & (1 << gameObject.layer)) != 0;
	}

	public static bool TryUseCapability(bool supported, MutationType mutation, Player owner)
	{
		if (!supported)
		{
			return false;
		}
		if (mutation == MutationType.NONE)
		{
			return true;
		}
		UserPlayer user = owner as UserPlayer;
		return user != null && user.mutations.TryUseMutation(mutation);
	}
}
