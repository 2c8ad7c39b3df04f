using System;
using UnityEngine;

/// <summary>
/// Unlocks Steam achievements for unlocked items and reached areas, as the lists pair them, and
/// plays the session's achieved sound for each new one. Without Steam nothing is unlocked.
/// </summary>
public class Achievements : MonoBehaviour
{
	[Serializable]
	public class ItemAchievement
	{
		public string unlockId;
		public string achievementId;
	}

	[Serializable]
	public class AreaAchievement
	{
		public int areaId;
		public string achievementId;
	}

	public ItemAchievement[] itemAchievements;
	public AreaAchievement[] areaAchievements;

	public void OnItemUnlocked(string unlockId)
	{
		foreach (ItemAchievement achievement in itemAchievements) {
			if (achievement.unlockId == unlockId)
				Unlock(achievement.achievementId);
		}
	}

	public void OnReachedArea(int areaId)
	{
		foreach (AreaAchievement achievement in areaAchievements) {
			if (achievement.areaId == areaId)
				Unlock(achievement.achievementId);
		}
	}

	private void Unlock(string achievementId)
	{
		if (!SteamManager.Initialized)
			return;
		if (SteamManager.current.UnlockAchievement(achievementId)) {
			Debug.Log("Achieved: " + achievementId, this);
			AudioEmitter sound = GameSession.current.achievedSound;
			if (sound != null)
				sound.Emit();
		}
	}
}
