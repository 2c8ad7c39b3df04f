/*
 * Shows Steam leaderboards one at a time, keeping the chosen board and the friends-only and
 * show-me filters in persistent settings. UpdateUI copies those settings into the toggles. When
 * Steam is running, it then hides all rows and asks the current board to download scores. Update
 * polls every frame and fills the rows once the board reports downloaded scores. The next and
 * previous buttons wrap around the boards held by SteamManager.current.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using System.Collections.Generic;
using Steamworks;

public class ScoresPanel : MonoBehaviour
{
    public static readonly Persistency.PersistentBool leaderboardFriendsOnly = new Persistency.PersistentBool("LeaderboardFriendsOnly", true);
    public static readonly Persistency.PersistentBool leaderboardShowMe = new Persistency.PersistentBool("LeaderboardShowMe", true);
    public static readonly Persistency.PersistentInt leaderboardIndex = new Persistency.PersistentInt("LeaderboardIndex", 0);

    public Toggle friendOnlyToggle;
    public Toggle showMeToggle;
    public Text leaderboardNameLabel;
    public Button nextLeaderboard;
    public Button previousLeaderboard;
    public DialogUI dialog;

    public Transform scoreInfoAnchor;
    private ScoreInfo[] scoreInfos;

    public void OnToggledFriends()
    {
        // The new toggle state is saved before UpdateUI, which copies the settings back into the
        // toggles and starts a fresh download.
        dialog.PlayToggleSound(friendOnlyToggle);
        leaderboardFriendsOnly.value = friendOnlyToggle.isOn;
        UpdateUI();
    }

    public void OnToggledShowMe()
    {
        dialog.PlayToggleSound(showMeToggle);
        leaderboardShowMe.value = showMeToggle.isOn;
        UpdateUI();
    }

    public void OnClickedNextLeaderboard()
    {
        dialog.PlayClickSound();
        CycleLeaderboardIndex(1);
        UpdateUI();
    }

    public void OnClickedPreviousLeaderboard()
    {
        dialog.PlayClickSound();
        CycleLeaderboardIndex(-1);
        UpdateUI();
    }

    private void CycleLeaderboardIndex(int offset)
    {
        SteamLeaderboard[] leaderboards = SteamManager.current.leaderboards;
        int count = leaderboards.Length;
        // Adding count keeps the index non-negative when stepping back: with 3 boards, index 0 and
        // offset -1 give (0+3-1)%3 = 2.
        leaderboardIndex.value = (leaderboardIndex.value + count + offset) % count;
    }

    public void DownloadLeaderboardEntries()
    {
        if (scoreInfos == null)
        {
            scoreInfos = scoreInfoAnchor.GetComponentsInChildren<ScoreInfo>(true);
        }

        // All rows are hidden first, so entries from the previous board or filter do not show
        // until new scores arrive.
        foreach (ScoreInfo info in scoreInfos)
        {
            info.Initialize();
        }

        bool showMe = leaderboardShowMe.value;
        bool friendsOnly = leaderboardFriendsOnly.value;
        GetLeaderboard().DownloadScores(showMe, friendsOnly);
    }

    public void Update()
    {
        if (SteamManager.Initialized)
        {
            SteamLeaderboard leaderboard = GetLeaderboard();
            // Rows are filled on any frame where the board reports downloaded scores.
            if (leaderboard.HasDownloadedScores())
            {
                UpdateLeaderboardEntries();
            }
        }
    }

    private void UpdateLeaderboardEntries()
    {
        Debug.Log("Updating leaderboard entries");

        SteamLeaderboard leaderboard = GetLeaderboard();

        leaderboardNameLabel.text = leaderboard.leaderboardName;


        // Rows follow the order of the downloaded entries. Extra rows are hidden, and entries
        // beyond the row count are dropped.
        List<LeaderboardEntry_t> entries = leaderboard.FetchDownloadedScores();
        for (int i = 0; i < scoreInfos.Length; i++)
        {
            if (i >= entries.Count)
            {
                scoreInfos[i].Initialize();
                continue;
            }

            LeaderboardEntry_t entry = entries[i];

            int rank = entry.m_nGlobalRank;
            // The shown name is the Steam persona name of the entry's user, and the local user is
            // found by comparing Steam IDs.
            string name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
            int scoreValue = entry.m_nScore;
            bool user = entry.m_steamIDUser == SteamUser.GetSteamID();
            // Each board supplies its own formatter that turns the raw integer score into display
            // text.
            string scoreText = leaderboard.leaderboardFormatter(scoreValue);

            scoreInfos[i].Initialize(rank, name, scoreText, user);
        }
    }

    public SteamLeaderboard GetLeaderboard()
    {
        SteamLeaderboard[] leaderboards = SteamManager.current.leaderboards;
        // The saved index must lie within the current board list.
        return leaderboards[leaderboardIndex.value];
    }

    public void UpdateUI()
    {
        friendOnlyToggle.interactable = false;
        showMeToggle.interactable = false;

        friendOnlyToggle.isOn = leaderboardFriendsOnly.value;
        showMeToggle.isOn = leaderboardShowMe.value;


        friendOnlyToggle.interactable = true;
        showMeToggle.interactable = true;


        // Without Steam, nothing can be downloaded, so the arrows are disabled and a status
        // message replaces the board name.
        if (SteamManager.Initialized)
        {
            leaderboardNameLabel.text = "Loading...";

            nextLeaderboard.interactable = true;
            previousLeaderboard.interactable = true;

            DownloadLeaderboardEntries();
        }
        else
        {
            leaderboardNameLabel.text = "Steam Unavailable";

            nextLeaderboard.interactable = false;
            previousLeaderboard.interactable = false;
        }
    }
}
