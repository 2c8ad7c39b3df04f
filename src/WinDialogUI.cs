/*
 * Victory dialog that fills the kill count and playtime into format strings taken from its labels'
 * editor text. Each frame it reveals two messages by character count. Return restarts the game,
 * and Menu ends it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class WinDialogUI : DialogUI
{
    public Text killsText;
    public Text timeText;
    private string killsFormat;
    private string timeFormat;

    public Text congratulatoryTextArea;
    private string congratulatoryText;
    public float congratulatoryTextAlpha;

    public Text gratitudeTextArea;
    private string gratitudeText;
    public float gratitudeTextAlpha;

    protected void Awake()
    {
        // The labels' initial texts are captured once as formats and full messages, before later
        // frames overwrite them.
        killsFormat = killsText.text;
        timeFormat = timeText.text;
        congratulatoryText = congratulatoryTextArea.text;
        gratitudeText = gratitudeTextArea.text;
    }


    public override void Return()
    {
        PlayClickSound();

        PlaySession.current.RestartGame();
    }

    public void Menu()
    {
        PlayClickSound();

        PlaySession.current.EndGame();
    }

    public void LateUpdate()
    {
        UpdateCongratulatoryText();
        UpdateGratitudeText();
    }

    private void UpdateCongratulatoryText()
    {
        int textLength = this.congratulatoryText.Length;
        // The alpha acts as a reveal fraction and must stay between 0 and 1. With a 40-character
        // text and alpha 0.5, the first 20 characters show.
        int progress = Mathf.FloorToInt(textLength * this.congratulatoryTextAlpha);
        string substring = this.congratulatoryText.Substring(0, progress);
        this.congratulatoryTextArea.text = substring;
    }

    private void UpdateGratitudeText()
    {
        int textLength = this.gratitudeText.Length;
        int progress = Mathf.FloorToInt(textLength * this.gratitudeTextAlpha);
        string substring = this.gratitudeText.Substring(0, progress);
        this.gratitudeTextArea.text = substring;
    }

    public override void ShowUI()
    {
        base.ShowUI();

        int kills = PlaySession.current.statistics.enemyKills;
        this.killsText.text = string.Format(this.killsFormat, kills);

        float playtime = PlaySession.current.progression.playtime;
        TimeSpan ts = TimeSpan.FromSeconds(playtime);
        // For example, 3725 seconds formats as 01:02:05. Whole days are not included in the hours.
        string playTimespanText = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);

        this.timeText.text = string.Format(this.timeFormat, playTimespanText);
    }
}
