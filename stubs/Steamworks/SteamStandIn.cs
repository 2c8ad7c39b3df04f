// Stand-in for what the Steam servers keep (Steam client, not available here): the local user, other users seen on
// leaderboards, the app's achievements and leaderboards, the user's stored achievements and every leaderboard
// entry, kept in steam.txt in Application.persistentDataPath (beside PlayerPrefs): loaded by SteamAPI.Init, written
// by StoreStats and by each leaderboard change. The host and tests name the user, define achievements and add
// leaderboards and other users' entries here. PlayerLoop.Reset forgets it all (the file stays).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks {
  public static class SteamStandIn {
    /// The local user's persona name.
    public static string personaName = "Player";

    internal const ulong BaseId = 76561197960265728UL;
    internal static readonly CSteamID localUser = new CSteamID(BaseId + 1);

    internal class User { public CSteamID id; public string name; public bool friend; }
    internal class Entry { public CSteamID user; public int score; public int[] details; }
    internal class Board {
      public string name;
      public ELeaderboardSortMethod sort;
      public ELeaderboardDisplayType display;
      public readonly List<Entry> entries = new List<Entry>();
    }
    internal class Achievement { public string id, name, description; public bool hidden; }

    internal static bool initialized, loaded, statsReceived;
    internal static string file;
    internal static readonly List<User> users = new List<User>();
    internal static readonly List<Board> boards = new List<Board>();
    internal static readonly List<Achievement> achievements = new List<Achievement>();
    internal static readonly HashSet<string> achieved = new HashSet<string>(), stored = new HashSet<string>();
    internal static readonly Dictionary<ulong, (LeaderboardEntry_t entry, int[] details)[]> downloads =
      new Dictionary<ulong, (LeaderboardEntry_t, int[])[]>();
    internal static readonly List<(ulong call, object result)> posted = new List<(ulong, object)>();
    internal static readonly Dictionary<ulong, Action<object>> waiting = new Dictionary<ulong, Action<object>>();
    internal static readonly List<Action<object>> listeners = new List<Action<object>>();
    static ulong lastHandle;

    static SteamStandIn() { PlayerLoop.reset += Clear; }

    static void Clear() {
      personaName = "Player";
      initialized = loaded = statsReceived = false;
      file = null;
      users.Clear(); boards.Clear(); achievements.Clear(); achieved.Clear(); stored.Clear();
      downloads.Clear(); posted.Clear(); waiting.Clear(); listeners.Clear();
    }

    /// Defines one of the app's achievements (as the Steamworks partner site would) for this run.
    public static void DefineAchievement(string id, string name, string description, bool hidden) {
      achievements.RemoveAll(a => a.id == id);
      achievements.Add(new Achievement { id = id, name = name, description = description, hidden = hidden });
    }

    /// Adds one of the app's leaderboards, so that FindLeaderboard finds it; an existing one keeps its settings.
    public static void AddLeaderboard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display) {
      if (!loaded) Load();
      FindOrAddBoard(name, sort, display);
      Save();
    }

    /// Puts another user's score on a leaderboard (added with descending numeric sort if it is new), replacing
    /// that user's entry; a friend's entries also show in friends-only downloads.
    public static void AddEntry(string leaderboard, string name, int score, bool friend) {
      if (!loaded) Load();
      var user = users.Find(u => u.name == name);
      if (user == null) {
        user = new User { id = new CSteamID(BaseId + 2 + (ulong)users.Count), name = name };
        users.Add(user);
      }
      user.friend = friend;
      var board = FindOrAddBoard(leaderboard, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending,
        ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
      board.entries.RemoveAll(e => e.user == user.id);
      board.entries.Add(new Entry { user = user.id, score = score, details = new int[0] });
      Save();
    }

    internal static void Check() {
      if (!initialized) throw new InvalidOperationException("Steamworks is not initialized.");
    }

    internal static SteamAPICall_t Post(object result) {
      var call = new SteamAPICall_t(++lastHandle);
      posted.Add((call.m_SteamAPICall, result));
      return call;
    }

    internal static void Broadcast(object result) { posted.Add((0, result)); }

    internal static ulong NewHandle() { return ++lastHandle; }

    internal static Board FindOrAddBoard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display) {
      var board = boards.Find(b => b.name == name);
      if (board == null) {
        board = new Board { name = name, sort = sort, display = display };
        boards.Add(board);
      }
      return board;
    }

    internal static Board GetBoard(SteamLeaderboard_t handle) {
      ulong i = handle.m_SteamLeaderboard;
      return i >= 1 && i <= (ulong)boards.Count ? boards[(int)i - 1] : null;
    }

    internal static SteamLeaderboard_t HandleOf(Board board) {
      return new SteamLeaderboard_t((ulong)boards.IndexOf(board) + 1);
    }

    /// The entries best first; equal scores keep the order they were posted in.
    internal static List<Entry> Ranked(Board board) {
      return board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
        ? board.entries.OrderBy(e => e.score).ToList()
        : board.entries.OrderByDescending(e => e.score).ToList();
    }

    internal static string NameOf(CSteamID id) {
      if (id == localUser) return personaName;
      var user = users.Find(u => u.id == id);
      return user != null ? user.name : "[unknown]";
    }

    internal static bool IsFriend(CSteamID id) {
      var user = users.Find(u => u.id == id);
      return user != null && user.friend;
    }

    internal static void Load() {
      loaded = true;
      file = Path.Combine(Application.persistentDataPath ?? "", "steam.txt");
      users.Clear(); boards.Clear(); achieved.Clear(); stored.Clear();
      if (!File.Exists(file)) return;
      foreach (string line in File.ReadAllLines(file)) {
        string[] f = line.Split('\t');
        switch (f[0]) {
          case "user":
            users.Add(new User { id = new CSteamID(ulong.Parse(f[1])), friend = f[2] == "1", name = f[3] });
            break;
          case "board":
            boards.Add(new Board { name = f[3], sort = (ELeaderboardSortMethod)int.Parse(f[1]),
              display = (ELeaderboardDisplayType)int.Parse(f[2]) });
            break;
          case "entry":
            boards[boards.Count - 1].entries.Add(new Entry { user = new CSteamID(ulong.Parse(f[1])),
              score = int.Parse(f[2]), details = f[3].Length == 0 ? new int[0] : f[3].Split(',').Select(int.Parse).ToArray() });
            break;
          case "achieved":
            stored.Add(f[1]);
            achieved.Add(f[1]);
            break;
        }
      }
    }

    internal static void Save() {
      var lines = new List<string>();
      foreach (var u in users) lines.Add("user\t" + u.id.m_SteamID + "\t" + (u.friend ? "1" : "0") + "\t" + u.name);
      foreach (var b in boards) {
        lines.Add("board\t" + (int)b.sort + "\t" + (int)b.display + "\t" + b.name);
        foreach (var e in b.entries) lines.Add("entry\t" + e.user.m_SteamID + "\t" + e.score + "\t" + string.Join(",", e.details));
      }
      foreach (string id in stored) lines.Add("achieved\t" + id);
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
      File.WriteAllLines(file, lines);
    }
  }
}
