using System.Collections.Generic;
using Steamworks;

/// <summary>
/// One Steam leaderboard, found (or created) by name when Steam starts. Downloads and uploads
/// asked for before it is found are sent once it is; each new download replaces the last.
/// </summary>
public class SteamLeaderboard
{
	public delegate string Formatter(int score);

	/// <summary>
	/// Rows shown around the user, and from the top when the user is not asked for.
	/// </summary>
	private static readonly int EntryCount = 10;

	public string leaderboardName;
	public Formatter leaderboardFormatter;

	private SteamLeaderboard_t? handle;
	private ELeaderboardDataRequest? pendingDownload;
	private int? pendingUpload;
	private CallResult<LeaderboardFindResult_t> findResult;
	private CallResult<LeaderboardScoresDownloaded_t> downloadResult;
	private CallResult<LeaderboardScoreUploaded_t> uploadResult;
	private List<LeaderboardEntry_t> downloadedScores;

	public SteamLeaderboard(string leaderboardName, Formatter leaderboardFormatter, ELeaderboardSortMethod sortMethod, ELeaderboardDisplayType displayType)
	{
		this.leaderboardName = leaderboardName;
		this.leaderboardFormatter = leaderboardFormatter;
		findResult = CallResult<LeaderboardFindResult_t>.Create(OnFound);
		downloadResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnDownloaded);
		uploadResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnUploaded);
		findResult.Set(SteamUserStats.FindOrCreateLeaderboard(leaderboardName, sortMethod, displayType));
	}

	private void OnFound(LeaderboardFindResult_t result, bool failure)
	{
		if (failure || result.m_bLeaderboardFound == 0) {
			UnityEngine.Debug.LogWarning("Leaderboard not found: " + leaderboardName);
			return;
		}
		handle = result.m_hSteamLeaderboard;
		if (pendingDownload != null)
			Download(pendingDownload.Value);
		if (pendingUpload != null)
			UploadScore(pendingUpload.Value);
		pendingDownload = null;
		pendingUpload = null;
	}

	/// <summary>
	/// Friends only: the user and the friends. Otherwise the rows around the user's rank, or the
	/// top rows.
	/// </summary>
	public void DownloadScores(bool showMe, bool friendsOnly)
	{
		downloadedScores = null;
		if (friendsOnly)
			Download(ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends);
		else if (showMe)
			Download(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser);
		else
			Download(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal);
	}

	private void Download(ELeaderboardDataRequest request)
	{
		if (handle == null) {
			pendingDownload = request;
			return;
		}
		int start = 1;
		if (request == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
			start = -(EntryCount / 2 - 1);
		downloadResult.Set(SteamUserStats.DownloadLeaderboardEntries(handle.Value, request, start, start + EntryCount - 1));
	}

	private void OnDownloaded(LeaderboardScoresDownloaded_t result, bool failure)
	{
		if (failure)
			return;
		var scores = new List<LeaderboardEntry_t>();
		for (int i = 0; i < result.m_cEntryCount; i++) {
			LeaderboardEntry_t entry;
			if (SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, i, out entry, null, 0))
				scores.Add(entry);
		}
		downloadedScores = scores;
	}

	/// <summary>
	/// True once a download has arrived that FetchDownloadedScores has not taken yet.
	/// </summary>
	public bool HasDownloadedScores()
	{
		return downloadedScores != null;
	}

	public List<LeaderboardEntry_t> FetchDownloadedScores()
	{
		List<LeaderboardEntry_t> scores = downloadedScores;
		downloadedScores = null;
		return scores;
	}

	/// <summary>
	/// Steam keeps the user's best score.
	/// </summary>
	public void UploadScore(int score)
	{
		if (handle == null) {
			pendingUpload = score;
			return;
		}
		uploadResult.Set(SteamUserStats.UploadLeaderboardScore(handle.Value, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0));
	}

	private void OnUploaded(LeaderboardScoreUploaded_t result, bool failure)
	{
		UnityEngine.Debug.Log("Uploaded " + result.m_nScore + " to " + leaderboardName + ": rank " + result.m_nGlobalRankNew);
	}
}
