/*
 * One leaderboard row: the parameterless Initialize hides it, and the other overload shows it with
 * a rank, name and score, colored differently for the local user.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreInfo : MonoBehaviour
{
    public Text rankLabel;
    public Text titleLabel;
    public Text scoreLabel;

    public Color defaultColor;
    public Color userColor;

    public void Initialize()
    {
        gameObject.SetActive(false);
    }

    public void Initialize(int rank, string title, string score, bool user)
    {
        gameObject.SetActive(true);

        rankLabel.text = rank.ToString();
        titleLabel.text = title;
        scoreLabel.text = score;

        // All three labels share one color, so the user's whole row stands out.
        SetColor(user ? userColor : defaultColor);
    }

    private void SetColor(Color color)
    {
        rankLabel.color = color;
        titleLabel.color = color;
        scoreLabel.color = color;
    }

    public void UpdateUI()
    {
    }
}
