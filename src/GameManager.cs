using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Listens for player and boss deaths, both of which end in the same game-over fade, and toggles
/// pause on Escape.
/// </summary>
public class GameManager : MonoBehaviour
{
    public GameObject gameOverScreen;
    public GameObject pauseScreen;
    public CanvasGroup gameOverCanvasGroup;
    public float deathAnimationDuration = 3.0f;
    public PlayerMovement playerMovement;
    public PlayerShooting playerShooting;

    private bool isPaused;

    /// <summary>
    /// Subscriptions are paired with OnDisable so a reloaded scene does not leave handlers on the
    /// static events.
    /// </summary>
    private void OnEnable()
    {
        isPaused = false;
        PlayerHealth.OnPlayerDied += HandlePlayerDied;
        BossController.OnBossDied += HandleBossDied;
        
    }

    private void OnDisable()
    {
        PlayerHealth.OnPlayerDied -= HandlePlayerDied;
        BossController.OnBossDied -= HandleBossDied;
    }

    private void Update()
    {
        // Check for escape key press to pause the game
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TogglePauseScreen();
        }
    }

    public void UnloadGameScene()
    {
        // Quitting from pause must not leave the menu frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }

    public void ResetGame()
    {
        // Time scale survives a scene load, so it must be reset here or the reloaded scene would
        // start frozen if restarted from pause.
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void HandlePlayerDied()
    {
        StartCoroutine(ShowGameOverSequence());
    }

    private void HandleBossDied()
    {
        StartCoroutine(ShowGameOverSequence());
    }

    /// <summary>
    /// Escape toggles: the first press pauses, the next resumes.
    /// </summary>
    private void TogglePauseScreen()
    {
        if (!isPaused)
        {
            pauseScreen.SetActive(true);
            Time.timeScale = 0f; // Pause the game
            isPaused = true;
            playerShooting.enabled = false; // Disable player shooting while paused

        }
        else if (isPaused)
        {
            pauseScreen.SetActive(false);
            Time.timeScale = 1f; // Resume the game
            isPaused = false;
            playerShooting.enabled = true; // Re-enable player shooting when resumed
        }

    }

    public void ResumeGame()
    {
        if (isPaused)
        {
            pauseScreen.SetActive(false);
            Time.timeScale = 1f;
            isPaused = false;
            playerShooting.enabled = true;
        }
        // Always hides the pause screen, even when the paused flag was already false.
        ForceResume();
    }

    public void ForceResume()
    {
        pauseScreen.SetActive(false);
    }

    /// <summary>
    /// Runs on scaled time, so pausing during the wait or fade stalls it until play resumes.
    /// </summary>
    private IEnumerator ShowGameOverSequence()
    {
        // 1. Stop player input
        if (playerMovement != null) playerMovement.LockControls();
        

        // 2. Wait for the death animation to play out
        yield return new WaitForSeconds(deathAnimationDuration);

        // 3. Enable the full phrase and fade in
        float fadeDuration = 1.0f;
        float timer = 0f;

        if (gameOverScreen != null) gameOverScreen.SetActive(true);

        // Alpha rises linearly, e.g. halfway through the 1 second fade it is 0.5; the last frame
        // can overshoot 1.
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            if (gameOverCanvasGroup != null)
            {
                float normalizedTime = timer / fadeDuration;
                gameOverCanvasGroup.alpha = normalizedTime; // Fades the UI
            }
            yield return null;
        }

        // Ensure it's fully visible at the end
        if (gameOverCanvasGroup != null) gameOverCanvasGroup.alpha = 1f;
    }
}
