using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Starts the Steam client API, runs its callbacks each frame and offers the user's achievements
/// and the game's leaderboards. GameSession adds it to its persisting object; Initialized is false
/// when Steam could not start, and the game then goes on without it.
/// </summary>
public class SteamManager : MonoBehaviour
{
	public static SteamManager current;

	public static bool Initialized { get { return current != null && current.initialized; } }

	public SteamLeaderboard[] leaderboards;

	private bool initialized;
	private bool statsReceived;
	private List<string> pendingAchievements = new List<string>();
	private Callback<UserStatsReceived_t> userStatsReceived;

	protected void Awake()
	{
		current = this;
		initialized = SteamAPI.Init();
		if (!initialized) {
			Debug.LogWarning("Steam is not available");
			return;
		}

		userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		SteamUserStats.RequestCurrentStats();

		leaderboards = new SteamLeaderboard[] {
			new SteamLeaderboard("Points", FormatNumber, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric),
			new SteamLeaderboard("Kills", FormatNumber, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric),
			new SteamLeaderboard("Fastest Win", FormatTime, ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeTimeSeconds),
		};
	}

	protected void Update()
	{
		if (initialized)
			SteamAPI.RunCallbacks();
	}

	protected void OnDestroy()
	{
		if (current != this)
			return;
		current = null;
		if (initialized)
			SteamAPI.Shutdown();
	}

	private static string FormatNumber(int score)
	{
		return score.ToString();
	}

	/// <summary>
	/// Seconds as the win dialog shows play time, for example 3725 as 01:02:05.
	/// </summary>
	private static string FormatTime(int seconds)
	{
		TimeSpan ts = TimeSpan.FromSeconds(seconds);
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
	}

	/// <summary>
	/// Called at the end of a game: points and kills always count, the play time only for a win.
	/// </summary>
	public void UploadScores(int points, int kills, float playtime, bool won)
	{
		leaderboards[0].UploadScore(points);
		leaderboards[1].UploadScore(kills);
		if (won)
			leaderboards[2].UploadScore(Mathf.RoundToInt(playtime));
	}

	private void OnUserStatsReceived(UserStatsReceived_t result)
	{
		if (result.m_eResult != EResult.k_EResultOK)
			return;
		statsReceived = true;
		foreach (string achievementId in pendingAchievements)
			UnlockAchievement(achievementId);
		pendingAchievements.Clear();
	}

	public string GetAchievementDisplayName(string achievementId)
	{
		return SteamUserStats.GetAchievementDisplayAttribute(achievementId, "name");
	}

	public string GetAchievementDisplayDescription(string achievementId)
	{
		return SteamUserStats.GetAchievementDisplayAttribute(achievementId, "desc");
	}

	public bool IsAchieved(string achievementId)
	{
		bool achieved;
		SteamUserStats.GetAchievement(achievementId, out achieved);
		return achieved;
	}

	/// <summary>
	/// Returns true when the achievement is newly unlocked. Before Steam has sent the user's
	/// achievements, the unlock waits for them and false is returned.
	/// </summary>
	public bool UnlockAchievement(string achievementId)
	{
		if (!statsReceived) {
			pendingAchievements.Add(achievementId);
			return false;
		}
		if (IsAchieved(achievementId) || !SteamUserStats.SetAchievement(achievementId))
			return false;
		SteamUserStats.StoreStats();
		return true;
	}
}
