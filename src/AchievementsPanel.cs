/*
 * Refreshes every AchievementInfo under an anchor and writes an achieved-of-total count into the
 * header.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementsPanel : MonoBehaviour
{
    public Text headerLabel;
    private string headerFormat;
    public Transform achievementInfoAnchor;

    private AchievementInfo[] achievementInfos;

    protected void Awake()
    {
        // The label's editor text is kept as a format string, with {0} for the achieved count and
        // {1} for the total.
        headerFormat = headerLabel.text;
        achievementInfos = achievementInfoAnchor.GetComponentsInChildren<AchievementInfo>(true);
    }

    public void UpdateUI()
    {
        int totalCount = achievementInfos.Length;
        int achievedCount = 0;

        foreach (AchievementInfo info in achievementInfos)
        {
            info.UpdateUI();

            if (info.IsAchieved())
            {
                achievedCount += 1;
            }
        }

        headerLabel.text = string.Format(headerFormat, achievedCount, totalCount);
    }
}
