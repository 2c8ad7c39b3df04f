/*
 * Shows the death screen with a random message and the kill count; Return restarts the game
 * instead of closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeathDialogUI : DialogUI
{
    public Text bodyText;
    public Text statsText;
    string statsFormat;

    [Multiline]
    public string[] lines;

    protected void Awake()
    {
        // The editor-set text is kept as a format string, with {0} receiving the kill count.
        statsFormat = statsText.text;
    }
    
	public override void Return()
	{
		PlaySession.current.RestartGame();
	}

	public override void ShowUI()
	{
		base.ShowUI();
		// lines
		int i = UnityEngine.Random.Range(0, lines.Length); 
        bodyText.text = lines[i];

		// stats
		int kills = PlaySession.current.statistics.enemyKills;
		statsText.text = string.Format(statsFormat, kills);
	}
}
