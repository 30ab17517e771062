using static UnityEngine.SceneManagement.SceneManager;

using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;

/// <summary>
/// Persistent singleton that tracks round scores per level and level wins across scenes, and drives
/// scene loads.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    
    [Header("Round Settings")]
    public int roundsToWin = 3;                 // First to X rounds wins the level
    public float roundResetDelay = 2f;

    [Header("Scene Management")]
    public string[] sceneOrder = { "LaserLevel", "Bomb Scene", "SwordScene" };
    public float sceneTransitionDelay = 3f; // Time to wait before transitioning to next scene

    [Header("UI")]
    public TextMeshProUGUI scoreText;

    [Header("Effects")]
    public GameObject fallingSpriteEffectPrefab;

    [Header("Winner Panel")]
    [SerializeField] private WinnerPanel winnerPanel;

    /// <summary>
    /// Indexed by the integer value of PlayerScript.Team; UpdateScoreUI reads index 0 as Blue and 1
    /// as Red.
    /// </summary>
    private int[] teamScores;
    private int totalTeams = 2;
    private int[] levelWins;                    // Track wins across scenes
    private int currentSceneIndex = 0;
    private bool roundEndInProgress = false;
    private bool sceneTransitioning = false;    // Flag to track if we're in a scene transition

    void Awake()
    {
        // The first instance survives scene loads; copies placed in later scenes remove only this
        // component, keeping children such as the winner panel, before subscribing to scene events.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            teamScores = new int[totalTeams];
            levelWins = new int[totalTeams];
            
            // Determine current scene index
            DetermineCurrentSceneIndex();
        }
        else if (Instance != this)
        {
            Destroy(this);
            return;
        }

        // Subscribe to scene loaded event
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    void OnDestroy()
    {
        // Unsubscribe from scene loaded event
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    private void DetermineCurrentSceneIndex()
    {
        string currentScene = GetActiveScene().name;
        for (int i = 0; i < sceneOrder.Length; i++)
        {
            if (sceneOrder[i] == currentScene)
            {
                currentSceneIndex = i;
                return;
            }
        }
        // Default to first scene if current scene not found in order
        currentSceneIndex = 0;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        DetermineCurrentSceneIndex();
        roundEndInProgress = false;
        sceneTransitioning = false;
        
        // Find the WinnerPanel in the new scene
        GameObject[] managers = GameObject.FindGameObjectsWithTag("GameManager");
        if (managers.Length == 0) // No GameManager found by tag
        {
            // Try to find by type
            GameManager[] gameManagers = FindObjectsOfType<GameManager>();
            foreach (GameManager gm in gameManagers)
            {
                if (gm != this) // Skip if this instance
                {
                    WinnerPanel foundPanel = gm.GetComponentInChildren<WinnerPanel>(true);
                    if (foundPanel != null)
                    {
                        winnerPanel = foundPanel;
                        Debug.Log("Found WinnerPanel in scene " + scene.name + ": " + winnerPanel.name);
                        break;
                    }
                }
            }
        }
        else
        {
            foreach (GameObject manager in managers)
            {
                if (manager != gameObject) // Skip if this instance
                {
                    WinnerPanel foundPanel = manager.GetComponentInChildren<WinnerPanel>(true);
                    if (foundPanel != null)
                    {
                        winnerPanel = foundPanel;
                        Debug.Log("Found WinnerPanel in scene " + scene.name + ": " + winnerPanel.name);
                        break;
                    }
                }
            }
        }
        
        // Search the whole scene for the WinnerPanel
        winnerPanel = FindObjectOfType<WinnerPanel>(true);
        if (winnerPanel != null) {
            Debug.Log("Found WinnerPanel via general search in scene " + scene.name + ": " + winnerPanel.name);
        } else {
            Debug.LogWarning("WinnerPanel not found in scene " + scene.name);
        }
        
        // Try to find and assign the score text component
        if (scoreText == null)
        {
            GameObject scoreTextObj = GameObject.FindGameObjectWithTag("ScoreText");
            if (scoreTextObj != null)
            {
                scoreText = scoreTextObj.GetComponent<TextMeshProUGUI>();
            }
            else
            {
                // Falls back to the first TextMeshProUGUI found, which may be a text other than
                // the score label.
                scoreText = FindObjectOfType<TextMeshProUGUI>();
            }
        }
        
        DestroyAllFallingSpriteEffects();
        
        UpdateScoreUI();
    }

    void Start()
    {
        UpdateScoreUI();
    }

    public void HandlePlayerDeath(PlayerScript deadPlayer, bool killedByLaser = false)
    {
        // Deaths caused by the scene reload itself are ignored so they cannot score a round.
        if (sceneTransitioning)
            return; // Don't process deaths during scene transitions

        // Start the death sequence coroutine
        StartCoroutine(DeathSequence(deadPlayer, killedByLaser));
    }

    private IEnumerator DeathSequence(PlayerScript deadPlayer, bool killedByLaser)
    {
        if (sceneTransitioning)
            yield break;
            
        // Check if we're in the first scene (LaserLevel)
        bool isFirstScene = sceneOrder[currentSceneIndex] == "LaserLevel";
        
        // Only spawn falling effect if not laser/sword death AND in first scene
        if (!killedByLaser && fallingSpriteEffectPrefab != null && isFirstScene)
        {
            SpawnFallingEffect(deadPlayer);
            // Hide the player visually without disabling components
            deadPlayer.Hide();
            // One frame lets the effect start before the player object is destroyed.
            yield return null; // Wait one frame for effect to start
        }

        // Destroy the player
        if (deadPlayer != null)
            Destroy(deadPlayer.gameObject);

        // Runs after Destroy is requested, but the object still exists this frame, so the dead
        // player must already report isAlive false to be left out of the count.
        CheckForRoundWinner();
    }

    public void CheckForRoundWinner()
    {
        // Makes the check run once per round; the flag is cleared only when a scene loads.
        if (roundEndInProgress || sceneTransitioning)
            return;

        PlayerScript[] players = FindObjectsOfType<PlayerScript>();
        int blueTeamAlive = 0, redTeamAlive = 0;

        foreach (var player in players)
        {
            if (player.isAlive)
            {
                if (player.team == PlayerScript.Team.Blue) blueTeamAlive++;
                else if (player.team == PlayerScript.Team.Red) redTeamAlive++;
            }
        }

        Debug.Log($"Round check: Blue team alive: {blueTeamAlive}, Red team alive: {redTeamAlive}");

        // Check for round winner
        if (blueTeamAlive > 0 && redTeamAlive == 0)
        {
            Debug.Log("Blue Team wins the round!");
            roundEndInProgress = true;
            TeamWonRound((int)PlayerScript.Team.Blue);
        }
        else if (redTeamAlive > 0 && blueTeamAlive == 0)
        {
            Debug.Log("Red Team wins the round!");
            roundEndInProgress = true;
            TeamWonRound((int)PlayerScript.Team.Red);
        }
        else if (blueTeamAlive == 0 && redTeamAlive == 0)
        {
            Debug.Log("It's a draw!");
            roundEndInProgress = true;
            Invoke(nameof(RestartRound), roundResetDelay);
        }
    }

    private void SpawnFallingEffect(PlayerScript deadPlayer)
    {
        // No effect is spawned while the scene is unloading or changing.
        if (sceneTransitioning || !gameObject.scene.isLoaded)
            return;
        
        // Spawn falling effect
        GameObject effectObj = Instantiate(fallingSpriteEffectPrefab);
        effectObj.transform.position = deadPlayer.transform.position;
        effectObj.transform.rotation = deadPlayer.transform.rotation;
        // Set tag for cleanup
        effectObj.tag = "FallingEffect";
        // Copy sprite and color if available
        SpriteRenderer playerSprite = deadPlayer.GetComponent<SpriteRenderer>();
        SpriteRenderer effectSprite = effectObj.GetComponent<SpriteRenderer>();
        if (playerSprite != null && effectSprite != null)
        {
            effectSprite.sprite = playerSprite.sprite;
            effectSprite.color = playerSprite.color;
            effectSprite.sortingOrder = playerSprite.sortingOrder;
        }
        // Destroy the effect after 3 seconds just in case
        Destroy(effectObj, 3f);
    }

    public void TeamWonRound(int teamIndex)
    {
        // Ignores indexes outside the score array so a bad team value cannot throw.
        if (teamIndex < 0 || teamIndex >= teamScores.Length)
            return;

        // Track round win
        teamScores[teamIndex]++;

        UpdateScoreUI();

        string teamName = teamIndex == (int)PlayerScript.Team.Blue ? "Blue" : "Red";
        Debug.Log($"Team {teamName} won this round!");
        Debug.Log($"Current round scores - Blue: {teamScores[0]}, Red: {teamScores[1]} (need {roundsToWin} to win level)");

        // Check if team won enough rounds to win the level
        if (teamScores[teamIndex] >= roundsToWin)
        {
            levelWins[teamIndex]++;

            Debug.Log($"🏆 Team {teamName} won this level!");
            Debug.Log($"📊 LEVEL WINS - Blue: {levelWins[0]}, Red: {levelWins[1]}");

            string currentScene = GetActiveScene().name;
            // The final level is identified by scene name, not by its position in sceneOrder.
            if (currentScene == "SwordScene")
            {
                Debug.Log("🎮 This is the SwordScene - showing winner panel!");
                // Special handling for the last level - always show the winner panel
                if (winnerPanel == null)
                {
                    // Try to find the WinnerPanel in the scene once more
                    winnerPanel = FindObjectOfType<WinnerPanel>(true);
                }

                if (winnerPanel != null)
                {
                    // Make sure the panel is active before showing the winner
                    winnerPanel.gameObject.SetActive(true);
                    // Immediately show the winner on the final scene
                    winnerPanel.ShowTeamWinner(teamName);
                    Debug.Log($"🎯 Winner panel activated: {winnerPanel.gameObject.activeSelf}");
                }
                else
                {
                    Debug.LogError("❌ WinnerPanel not found in SwordScene!");
                }
            }
            else
            {
                // Not the last level, transition to next scene
                if (currentSceneIndex < sceneOrder.Length - 1)
                {
                    Debug.Log("➡️ Moving to next scene...");
                    StartCoroutine(TransitionToNextScene());
                }
                else
                {
                    // This shouldn't happen since we're checking for SwordScene above
                    Debug.Log("🏁 FINAL SCENE COMPLETED - CALLING ShowGameCompleteMessage!");
                    StartCoroutine(ShowGameCompleteMessage());
                }
            }
        }
        else
        {
            // Team won a round but not the level, restart the round
            Debug.Log($"⏰ Round continues, restarting in {roundResetDelay} seconds");
            // Reloading the active scene resets the arena while this persistent manager keeps the
            // scores.
            Invoke(nameof(RestartRound), roundResetDelay);
        }
    }

    private IEnumerator TransitionToNextScene()
    {
        // Set before the delay so deaths during the wait are ignored.
        sceneTransitioning = true;
        
        // Wait before transitioning
        yield return new WaitForSeconds(sceneTransitionDelay);
        
        // Reset round scores for the new scene
        for (int i = 0; i < teamScores.Length; i++)
        {
            teamScores[i] = 0;
        }
        
        // Load next scene
        currentSceneIndex++;
        
        DestroyAllFallingSpriteEffects();
        
        LoadScene(sceneOrder[currentSceneIndex]);
    }

    private IEnumerator ShowGameCompleteMessage()
    {
        sceneTransitioning = true;
        Debug.Log("ShowGameCompleteMessage called - attempting to show winner panel");
        
        // Make sure the winnerPanel reference is not null
        if (winnerPanel == null)
        {
            Debug.LogError("WinnerPanel reference missing in GameManager! Make sure to assign it in the Inspector.");
            yield break;
        }
        
        // Ensure the panel is active before showing winner
        winnerPanel.gameObject.SetActive(true);
        Debug.Log($"Winner panel active state: {winnerPanel.gameObject.activeSelf}");

        // Log the final scores for debugging
        Debug.Log($"Final Results → Blue: {levelWins[0]}, Red: {levelWins[1]}");

        // Immediately call ShowTeamWinner without waiting
        if (levelWins[0] > levelWins[1])
        {
            Debug.Log("Blue team wins - displaying winner panel");
            winnerPanel.ShowTeamWinner("Blue");
        }
        else if (levelWins[1] > levelWins[0])
        {
            Debug.Log("Red team wins - displaying winner panel");
            winnerPanel.ShowTeamWinner("Red");
        }
        else
        {
            Debug.Log("It's a tie - displaying tie panel");
            winnerPanel.ShowTie();
        }
        
        Debug.Log($"Winner panel active state after showing winner: {winnerPanel.gameObject.activeSelf}");

        yield break; // Exit without additional waiting
    }

    private void RestartRound()
    {
        // Blocks deaths and round checks until OnSceneLoaded clears the flag after the reload.
        sceneTransitioning = true;
        DestroyAllFallingSpriteEffects();
        
        // Reloads by build index, so the same arena restarts with fresh players.
        LoadScene(GetActiveScene().buildIndex);
    }

    private void UpdateScoreUI()
    {
        if (scoreText == null)
        {
            // Try to find it by tag or type
            GameObject scoreTextObj = GameObject.FindGameObjectWithTag("ScoreText");
            if (scoreTextObj != null)
            {
                scoreText = scoreTextObj.GetComponent<TextMeshProUGUI>();
            }
            else
            {
                scoreText = FindObjectOfType<TextMeshProUGUI>();
            }
            
            if (scoreText == null)
                return; // Still null, nothing to do
        }
        
        // No level wins in the UI, only round scores
        string scoreInfo = $"<color=blue>Blue: {teamScores[0]}</color>  <color=red>Red: {teamScores[1]}</color>";
        scoreText.text = scoreInfo;
    }

    private void DestroyAllFallingSpriteEffects()
    {
        // Destroy all FallingSpriteEffect components in the scene
        foreach (var effect in FindObjectsOfType<FallingSpriteEffect>(true))
        {
            if (effect != null && effect.gameObject != null)
            {
                Destroy(effect.gameObject);
            }
        }
        // Also destroy any GameObjects with the "FallingEffect" tag
        GameObject[] effectsByTag = GameObject.FindGameObjectsWithTag("FallingEffect");
        foreach (var obj in effectsByTag)
        {
            if (obj != null)
            {
                Destroy(obj);
            }
        }
    }

    // Call this on scene unload to prevent callback errors
    void OnSceneUnloaded(Scene scene)
    {
        // Prevent further destroy attempts and clean up
        sceneTransitioning = true;
        DestroyAllFallingSpriteEffects();
    }

    public void ResetAllScores()
    {
        if (teamScores != null)
        {
            for (int i = 0; i < teamScores.Length; i++)
            {
                teamScores[i] = 0;
            }
        }
        
        if (levelWins != null)
        {
            for (int i = 0; i < levelWins.Length; i++)
            {
                levelWins[i] = 0;
            }
        }
        
        // Does not reset sceneTransitioning or load a scene; the caller has to handle that.
        currentSceneIndex = 0;
        
        // Hide winner panel if active
        if (winnerPanel != null)
        {
            winnerPanel.gameObject.SetActive(false);
        }
    }
}
