/*
 * Shows the end-of-round result. Each Show method sets the text when winnerText is assigned, then
 * activates the panel's GameObject. The restart button hides the panel, resets scores through
 * GameManager and reloads the LaserLevel scene; without a GameManager it only hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WinnerPanel : MonoBehaviour
{
    public TextMeshProUGUI winnerText;
    public Button restartButton;

    void Start()
    {
        // Start runs on the first activation, so a panel that begins hidden wires its button when
        // a Show method first enables it.
        if (restartButton != null)
            restartButton.onClick.AddListener(OnRestartClicked);
    }

    public void ShowWinner(int playerIndex)
    {
        if (winnerText != null)
            winnerText.text = $"Player {playerIndex} Wins!";
        // If winnerText is null, do nothing

        gameObject.SetActive(true);
    }

    public void ShowTeamWinner(string teamName)
    {
        Debug.Log($"WinnerPanel.ShowTeamWinner called for team: {teamName}");

        // Team names match case-insensitively but keep their original spelling, and the rich-text
        // color tag is added only for blue and red.
        if (winnerText != null)
        {
            // Add color tags for Blue and Red
            if (teamName.ToLower() == "blue")
            {
                winnerText.text = $"<color=blue>Team {teamName}</color> Wins!";
            }
            else if (teamName.ToLower() == "red")
            {
                winnerText.text = $"<color=red>Team {teamName}</color> Wins!";
            }
            else
            {
                winnerText.text = $"Team {teamName} Wins!";
            }
        }

        gameObject.SetActive(true);
        Debug.Log($"WinnerPanel.ShowTeamWinner - panel active state: {gameObject.activeSelf}");
    }

    public void ShowTie()
    {
        if (winnerText != null)
            winnerText.text = "It's a Tie!";
        gameObject.SetActive(true);
    }

    private void OnRestartClicked()
    {
        gameObject.SetActive(false);
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResetAllScores();
            UnityEngine.SceneManagement.SceneManager.LoadScene("LaserLevel");
        }
    }
}
