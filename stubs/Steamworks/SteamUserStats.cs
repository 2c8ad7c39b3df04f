// Stand-in for Steamworks.NET's SteamUserStats, SteamFriends and SteamUser (Steam client, not available here): the
// local user's achievements (readable once RequestCurrentStats has been answered, kept by StoreStats) and the
// leaderboards of SteamStandIn, answered through call results on the next SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks {
  public static class SteamUserStats {
    public static bool RequestCurrentStats() {
      SteamStandIn.Check();
      SteamStandIn.Broadcast(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamStandIn.localUser });
      return true;
    }

    public static bool GetAchievement(string pchName, out bool pbAchieved) {
      pbAchieved = Known(pchName) && SteamStandIn.achieved.Contains(pchName);
      return Known(pchName);
    }

    public static bool SetAchievement(string pchName) {
      if (!Known(pchName)) return false;
      SteamStandIn.achieved.Add(pchName);
      return true;
    }

    public static bool ClearAchievement(string pchName) {
      if (!Known(pchName)) return false;
      SteamStandIn.achieved.Remove(pchName);
      return true;
    }

    public static bool StoreStats() {
      SteamStandIn.Check();
      if (!SteamStandIn.statsReceived) return false;
      SteamStandIn.stored.Clear();
      SteamStandIn.stored.UnionWith(SteamStandIn.achieved);
      SteamStandIn.Save();
      SteamStandIn.Broadcast(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
      return true;
    }

    /// "name", "desc" or "hidden" ("0" or "1") of a defined achievement; "" otherwise.
    public static string GetAchievementDisplayAttribute(string pchName, string pchKey) {
      SteamStandIn.Check();
      var a = SteamStandIn.achievements.Find(x => x.id == pchName);
      if (a == null) return "";
      switch (pchKey) {
        case "name": return a.name;
        case "desc": return a.description;
        case "hidden": return a.hidden ? "1" : "0";
        default: return "";
      }
    }

    static bool Known(string name) {
      SteamStandIn.Check();
      return SteamStandIn.statsReceived && SteamStandIn.achievements.Exists(a => a.id == name);
    }

    public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) {
      SteamStandIn.Check();
      var board = SteamStandIn.boards.Find(b => b.name == pchLeaderboardName);
      return SteamStandIn.Post(new LeaderboardFindResult_t {
        m_hSteamLeaderboard = board != null ? SteamStandIn.HandleOf(board) : default,
        m_bLeaderboardFound = (byte)(board != null ? 1 : 0) });
    }

    public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType) {
      SteamStandIn.Check();
      int count = SteamStandIn.boards.Count;
      var board = SteamStandIn.FindOrAddBoard(pchLeaderboardName, eLeaderboardSortMethod, eLeaderboardDisplayType);
      if (SteamStandIn.boards.Count != count) SteamStandIn.Save();
      return SteamStandIn.Post(new LeaderboardFindResult_t { m_hSteamLeaderboard = SteamStandIn.HandleOf(board), m_bLeaderboardFound = 1 });
    }

    public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard) {
      SteamStandIn.Check();
      return SteamStandIn.GetBoard(hSteamLeaderboard)?.name ?? "";
    }

    public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard) {
      SteamStandIn.Check();
      return SteamStandIn.GetBoard(hSteamLeaderboard)?.entries.Count ?? 0;
    }

    public static ELeaderboardDisplayType GetLeaderboardDisplayType(SteamLeaderboard_t hSteamLeaderboard) {
      SteamStandIn.Check();
      return SteamStandIn.GetBoard(hSteamLeaderboard)?.display ?? ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNone;
    }

    /// KeepBest replaces the user's entry only with a better score; ForceUpdate always does.
    public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount) {
      SteamStandIn.Check();
      var board = SteamStandIn.GetBoard(hSteamLeaderboard);
      if (board == null) return SteamAPICall_t.Invalid;
      var user = SteamStandIn.localUser;
      var old = board.entries.Find(e => e.user == user);
      int previous = old != null ? SteamStandIn.Ranked(board).IndexOf(old) + 1 : 0;
      bool ascending = board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
      bool change = old == null || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
        || (ascending ? nScore < old.score : nScore > old.score);
      var now = old;
      if (change) {
        board.entries.Remove(old);
        // Any number of details is kept here, while Steamworks accepts at most
        // k_cLeaderboardDetailsMax (64) per entry.
        now = new SteamStandIn.Entry { user = user, score = nScore, details = (pScoreDetails ?? new int[0]).Take(cScoreDetailsCount).ToArray() };
        board.entries.Add(now);
        SteamStandIn.Save();
      }
      // m_bSuccess is always 1 for a known board in this stub, whereas Steam can report a failed
      // upload with 0.
      return SteamStandIn.Post(new LeaderboardScoreUploaded_t {
        m_bSuccess = 1, m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore, m_bScoreChanged = (byte)(change ? 1 : 0),
        m_nGlobalRankNew = SteamStandIn.Ranked(board).IndexOf(now) + 1, m_nGlobalRankPrevious = previous });
    }

    /// Global: ranks nRangeStart..nRangeEnd. GlobalAroundUser: the user's rank plus nRangeStart..nRangeEnd,
    /// shifted to keep the count near the top or bottom; nothing when the user has no entry. Friends: the user
    /// and the friends, whatever the range.
    public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd) {
      SteamStandIn.Check();
      var board = SteamStandIn.GetBoard(hSteamLeaderboard);
      if (board == null) return SteamAPICall_t.Invalid;
      var ranked = SteamStandIn.Ranked(board);
      var user = SteamStandIn.localUser;
      var picked = new List<int>();
      switch (eLeaderboardDataRequest) {
        case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal:
          for (int i = Math.Max(nRangeStart, 1) - 1; i < Math.Min(nRangeEnd, ranked.Count); i++) picked.Add(i);
          break;
        case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
          int me = ranked.FindIndex(e => e.user == user);
          if (me < 0 || nRangeEnd < nRangeStart) break;
          int first = Math.Max(me + nRangeStart, 0), last = first + nRangeEnd - nRangeStart;
          if (last >= ranked.Count) { last = ranked.Count - 1; first = Math.Max(last - (nRangeEnd - nRangeStart), 0); }
          for (int i = first; i <= last; i++) picked.Add(i);
          break;
        case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
          for (int i = 0; i < ranked.Count; i++) {
            if (ranked[i].user == user || SteamStandIn.IsFriend(ranked[i].user)) picked.Add(i);
          }
          break;
      }
      ulong handle = SteamStandIn.NewHandle();
      SteamStandIn.downloads[handle] = picked.Select(i => (new LeaderboardEntry_t {
        m_steamIDUser = ranked[i].user, m_nGlobalRank = i + 1, m_nScore = ranked[i].score, m_cDetails = ranked[i].details.Length },
        ranked[i].details)).ToArray();
      return SteamStandIn.Post(new LeaderboardScoresDownloaded_t {
        m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle), m_cEntryCount = picked.Count });
    }

    public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax) {
      SteamStandIn.Check();
      pLeaderboardEntry = default;
      if (!SteamStandIn.downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out var entries)) return false;
      if (index < 0 || index >= entries.Length) return false;
      pLeaderboardEntry = entries[index].entry;
      if (pDetails != null) Array.Copy(entries[index].details, pDetails, Math.Min(Math.Min(cDetailsMax, pDetails.Length), entries[index].details.Length));
      return true;
    }
  }

  public static class SteamFriends {
    public static string GetPersonaName() {
      SteamStandIn.Check();
      return SteamStandIn.personaName;
    }

    public static string GetFriendPersonaName(CSteamID steamIDFriend) {
      SteamStandIn.Check();
      return SteamStandIn.NameOf(steamIDFriend);
    }
  }

  public static class SteamUser {
    public static CSteamID GetSteamID() {
      SteamStandIn.Check();
      return SteamStandIn.localUser;
    }
  }
}
