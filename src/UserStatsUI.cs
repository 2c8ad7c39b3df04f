using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The run's statistics at its end, one ValueUI a line, revealed line by line.
/// </summary>
public class UserStatsUI : MonoBehaviour
{
	public ValueUI[] lines;
	public float revealLineDelay = 0.5f;
	public Color colorAlive = Color.green;
	public Color colorDead = Color.red;

	private int lineCount;

	/// <summary>
	/// Fills the lines from the play session and hides them until RevealStats; lines beyond the
	/// statistics stay hidden.
	/// </summary>
	public void SetupUserStats(bool alive)
	{
		var stats = new List<KeyValuePair<string, string>>();
		var progression = PlaySession.current.progression;
		var statistics = PlaySession.current.statistics;

		TimeSpan ts = TimeSpan.FromSeconds(progression.playtime);
		stats.Add(new KeyValuePair<string, string>("Time", string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds)));
		stats.Add(new KeyValuePair<string, string>("Areas", progression.areasPlayed.ToString()));
		stats.Add(new KeyValuePair<string, string>("Level", progression.level.ToString()));
		stats.Add(new KeyValuePair<string, string>("Kills", statistics.enemyKills.ToString()));
		stats.Add(new KeyValuePair<string, string>("Damage", Mathf.RoundToInt(statistics.damageInflicted).ToString()));
		stats.Add(new KeyValuePair<string, string>("Weapon uses", statistics.weaponUses.ToString()));
		stats.Add(new KeyValuePair<string, string>("Mutations", statistics.mutations.ToString()));

		lineCount = Mathf.Min(stats.Count, lines.Length);
		for (int i = 0; i < lines.Length; i++)
		{
			if (i < lineCount)
			{
				lines[i].SetText(stats[i].Key, stats[i].Value);
				lines[i].SetColor(alive ? colorAlive : colorDead);
			}
			lines[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Waits in real time, so the lines still come while the game is paused.
	/// </summary>
	public IEnumerator RevealStats()
	{
		gameObject.SetActive(true);
		for (int i = 0; i < lineCount; i++)
		{
			lines[i].gameObject.SetActive(true);
			yield return new WaitForSecondsRealtime(revealLineDelay);
		}
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
	}
}
