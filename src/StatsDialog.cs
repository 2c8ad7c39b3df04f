/// <summary>
/// Stats dialog that refreshes its achievements, items and scores panels, in that order, each time
/// it is shown.
/// </summary>
public class StatsDialog : DialogUI
{
    public AchievementsPanel achievementsPanel;
    public ScoresPanel scoresPanel;
    public ItemsPanel itemsPanel;

    protected void Awake()
    {
    }


    public override void ShowUI()
    {
        base.ShowUI();

        UpdateUI();
    }

    private void UpdateUI()
    {
        achievementsPanel.UpdateUI();
        itemsPanel.UpdateUI();
        scoresPanel.UpdateUI();
    }
}
