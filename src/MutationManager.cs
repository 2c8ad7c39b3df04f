/*
 * Tracks which mutation types are locked, available or active and how many picks remain, and
 * counts down a cooldown per type each frame. Initialize must run first: it builds a Mutation per
 * configured setup, fills the type map, moves the types from locked to available and shuffles
 * them. CanSelectMutationType offers only the first few shuffled available entries. SelectMutation
 * then moves the chosen type to active, reshuffles and notifies the play session. The pick count
 * and the three lists can be saved to and read from a binary stream; cooldowns and the type map
 * are not part of that state.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class MutationManager : MonoBehaviour
{
	public List<Mutation> mutations;

	[System.Serializable]
	private class PersistentState
	{
		public int mutationsRemaining = 0;

		public List<MutationType> lockedMutations = new List<MutationType>();
		public List<MutationType> availableMutations = new List<MutationType>();
		public List<MutationType> activeMutations = new List<MutationType>();
	}
	private PersistentState state = new PersistentState();

	private Dictionary<MutationType, Mutation> typeMap = new Dictionary<MutationType, Mutation>();

	/// <summary>
	/// Format: an Int32 pick count, then the locked, available and active lists, each written as an
	/// Int32 count followed by one Int32 per type. ReadMutationsState reads in the same order.
	/// </summary>
	public void WriteMutationsState(Stream stream)
	{
		var writer = new BinaryWriter(stream);
		writer.Write(this.state.mutationsRemaining);
		WriteTypeList(writer, this.state.lockedMutations);
		WriteTypeList(writer, this.state.availableMutations);
		WriteTypeList(writer, this.state.activeMutations);
		writer.Flush();
	}

	public void ReadMutationsState(Stream stream)
	{
		var reader = new BinaryReader(stream);
		var loaded = new PersistentState();
		loaded.mutationsRemaining = reader.ReadInt32();
		ReadTypeList(reader, loaded.lockedMutations);
		ReadTypeList(reader, loaded.availableMutations);
		ReadTypeList(reader, loaded.activeMutations);
		// The loaded state replaces the current one only after every read succeeds, so a truncated
		// stream throws and leaves the old state in place.
		this.state = loaded;
	}

	private static void WriteTypeList(BinaryWriter writer, List<MutationType> list)
	{
		writer.Write(list.Count);
		foreach(MutationType type in list)
		{
			writer.Write((int)type);
		}
	}

	private static void ReadTypeList(BinaryReader reader, List<MutationType> list)
	{
		int count = reader.ReadInt32();
		for(int i = 0; i < count; i++)
		{
			list.Add((MutationType)reader.ReadInt32());
		}
	}

	public void IncreaseMutationsRemaining()
	{
		this.state.mutationsRemaining += 1;
	}

	public Mutation TryGetMutation(MutationType type)
	{
		Mutation result;
		if(!typeMap.TryGetValue(type, out result))
		{
			return null;
		}
		return result;
	}
	
	public Mutation GetMutation(MutationType type)
	{
		Mutation result;
		if(!typeMap.TryGetValue(type, out result))
		{
			throw new UnityException("Unknown mutation: " + type);
		}
		return result;
	}

	public bool HasMutation(MutationType mutationType)
	{
		return this.state.activeMutations.Contains(mutationType);
	}

	public bool IsMutationReady(MutationType mutationType)
	{
		Mutation mutationData = TryGetMutation(mutationType);
		if(mutationData == null)
		{
			return false;
		}
		// Unknown types and types not yet active both report not ready.
		return HasMutation(mutationType) && !mutationData.IsOnCooldown();
	}

	public bool TryUseMutation(MutationType mutationType)
	{
		Mutation mutationData = TryGetMutation(mutationType);
		if(mutationData == null)
		{
			return false;
		}
		// HasMutation is checked first, so an inactive type never starts its cooldown.
		return HasMutation(mutationType) && mutationData.TryUse();
	}

	public void UseMutation(MutationType mutationType)
	{
		// Throws for a type with no setup, and starts the cooldown whether or not the type is
		// active.
		Mutation mutationData = GetMutation(mutationType);
		mutationData.Use();
	}

	public List<MutationType> GetActiveMutations()
	{
		// Returns the live list rather than a copy, so changes made by the caller alter the saved
		// state.
		return this.state.activeMutations;
	}

	public void SelectMutation(MutationType mutationType)
	{
		Mutation mutationData = GetMutation(mutationType);

		// Not checked against zero here; CanSelectMutationType is the check that refuses a pick
		// when the count is zero or less.
		state.mutationsRemaining -= 1;

		state.availableMutations.Remove(mutationType);
		state.activeMutations.Add(mutationType);

		UnlockMutations();
		// Reshuffling changes which types fall inside the limited selection window next time.
		PlaySession.ShuffleList(state.availableMutations);

		PlaySession.current.OnMutated(mutationData, this);
	}

	private bool IsDependenciesSatisfied(MutationType mutationType)
	{
		return true;
	}

	public bool IsMutationUnlocked(MutationType mutationType)
	{
		return state.availableMutations.Contains(mutationType);
	}

	public bool IsMutationSelectable(MutationType mutationType)
	{
		int count = state.availableMutations.Count;
		if(!PlaySession.current.cheating.mutationCheating)
		{
			int maxCount = GameSession.current.settings.mutationsInSelection;
			// Only the first mutationsInSelection shuffled entries are offered. With 5 available
			// and a setting of 3, indices 0 to 2 can match and the others return false. The
			// cheating flag lifts this limit.
			count = Mathf.Min(maxCount, count);
		}

		for(int i = 0; i < count; i++)
		{
			if(state.availableMutations[i] == mutationType)
			{
				return true;
			}
		}
		return false;
	}

	public bool CanSelectMutationType(MutationType mutationType)
	{
		if(state.mutationsRemaining <= 0)
		{
			return false;
		}

		if(HasMutation(mutationType))
		{
			return false;
		}

		if(!IsMutationSelectable(mutationType))
		{
			return false;
		}

		return true;
	}

	public bool CanMutate()
	{
		return state.availableMutations.Count > 0 && state.mutationsRemaining > 0;
	}

	public void Initialize()
	{
		mutations = new List<Mutation>();

		GameSettings settings = GameSession.current.settings;
		foreach(MutationSetup s in settings.mutationSetups)
		{
			var m = new Mutation(s);
			mutations.Add(m);
			// Dictionary.Add throws if two setups share the same type.
			typeMap.Add(s.type, m);

			state.lockedMutations.Add(s.type);
		}

		UnlockMutations();
		PlaySession.ShuffleList(state.availableMutations);
	}

	protected void Update()
	{
		for(int i = 0; i < mutations.Count; ++i)
		{
			var m = mutations[i];
			m.Step(Time.deltaTime);
		}
	}

	private void UnlockMutations()
	{
		// Walks backwards so that RemoveAt does not shift entries still to be visited. Since
		// IsDependenciesSatisfied returns true, every locked type moves to available.
		for(int i = state.lockedMutations.Count - 1; i >= 0; --i)
		{
			var mutationType = state.lockedMutations[i];
			if(IsDependenciesSatisfied(mutationType))
			{
				state.lockedMutations.RemoveAt(i);
				state.availableMutations.Add(mutationType);
			}
		}
	}

	public int GetMutationsRemaining()
	{
		return state.mutationsRemaining;
	}
}
