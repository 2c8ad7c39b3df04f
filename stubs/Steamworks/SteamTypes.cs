// Stand-in for the Steamworks.NET handle, callback and enum types (Steam client, not available here): the plain
// value types that the calls of SteamAPI, SteamUserStats, SteamFriends and SteamUser take and answer with.
using System;

namespace Steamworks {
  public struct CSteamID : IEquatable<CSteamID> {
    public ulong m_SteamID;
    public CSteamID(ulong id) { m_SteamID = id; }
    public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
    public override bool Equals(object obj) { return obj is CSteamID other && Equals(other); }
    public override int GetHashCode() { return m_SteamID.GetHashCode(); }
    public override string ToString() { return m_SteamID.ToString(); }
    public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
    public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
  }

  public struct SteamAPICall_t : IEquatable<SteamAPICall_t> {
    public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
    public ulong m_SteamAPICall;
    public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
    public override bool Equals(object obj) { return obj is SteamAPICall_t other && Equals(other); }
    public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
    public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall == b.m_SteamAPICall; }
    public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall != b.m_SteamAPICall; }
  }

  /// <summary>
  /// Unlike Steamworks.NET, where these handle structs have == and != operators, AppId_t,
  /// SteamLeaderboard_t and SteamLeaderboardEntries_t here have none, so they compare only through
  /// the default Equals.
  /// </summary>
  public struct AppId_t {
    public uint m_AppId;
    public AppId_t(uint value) { m_AppId = value; }
  }

  public struct SteamLeaderboard_t {
    public ulong m_SteamLeaderboard;
    public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
  }

  public struct SteamLeaderboardEntries_t {
    public ulong m_SteamLeaderboardEntries;
    public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
  }

  public struct LeaderboardEntry_t {
    public CSteamID m_steamIDUser;
    public int m_nGlobalRank;
    public int m_nScore;
    public int m_cDetails;
  }

  /// <summary>
  /// Steamworks.NET also carries an m_nGameID field in this callback and in UserStatsStored_t; this
  /// stub leaves it out.
  /// </summary>
  public struct UserStatsReceived_t {
    public EResult m_eResult;
    public CSteamID m_steamIDUser;
  }

  public struct UserStatsStored_t {
    public EResult m_eResult;
  }

  public struct LeaderboardFindResult_t {
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public byte m_bLeaderboardFound;
  }

  public struct LeaderboardScoreUploaded_t {
    public byte m_bSuccess;
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public int m_nScore;
    public byte m_bScoreChanged;
    public int m_nGlobalRankNew;
    public int m_nGlobalRankPrevious;
  }

  public struct LeaderboardScoresDownloaded_t {
    public SteamLeaderboard_t m_hSteamLeaderboard;
    public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
    public int m_cEntryCount;
  }

  public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

  public enum ELeaderboardDataRequest {
    k_ELeaderboardDataRequestGlobal = 0,
    k_ELeaderboardDataRequestGlobalAroundUser = 1,
    k_ELeaderboardDataRequestFriends = 2,
  }

  public enum ELeaderboardSortMethod {
    k_ELeaderboardSortMethodNone = 0,
    k_ELeaderboardSortMethodAscending = 1,
    k_ELeaderboardSortMethodDescending = 2,
  }

  public enum ELeaderboardDisplayType {
    k_ELeaderboardDisplayTypeNone = 0,
    k_ELeaderboardDisplayTypeNumeric = 1,
    k_ELeaderboardDisplayTypeTimeSeconds = 2,
    k_ELeaderboardDisplayTypeTimeMilliSeconds = 3,
  }

  public enum ELeaderboardUploadScoreMethod {
    k_ELeaderboardUploadScoreMethodNone = 0,
    k_ELeaderboardUploadScoreMethodKeepBest = 1,
    k_ELeaderboardUploadScoreMethodForceUpdate = 2,
  }
}
