/*
 * Drives the main menu, settings menu and game manager through scene loads, key presses and button
 * callbacks, checking their effects on the scene manager, screen, quality, time and application
 * settings and on console output. Scenes are registered as builder callbacks, and a requested load
 * takes effect after the next frame. The Settings and Manager helpers wire the fields each
 * component reads before its first frame runs.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Menus, settings and game flow: J1-J7.</summary>
public class MenuTests : SceneTest
{
    [Fact]
    public void J1_StartGameLoadsMainPhaseAtFullSpeed()
    {
        bool built = false;
        // The builder sets a flag, so the test can see that loading actually ran the scene's
        // setup.
        SceneManager.Register("MainPhase", () => built = true);
        var menu = new GameObject("Menu").AddComponent<MainMenuManager>();
        // Starting from a frozen time scale checks that StartGame restores normal speed.
        Time.timeScale = 0f;

        menu.StartGame();
        Host.RunFrame();

        Assert.True(built);
        Assert.Equal("MainPhase", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        // Unity's equality overload makes a destroyed object compare equal to null, so this
        // confirms the scene change removed the menu.
        Assert.True(menu == null);
    }

    [Fact]
    public void J2_QuitGameQuitsAndLogs()
    {
        TextWriter console = System.Console.Out;
        var output = new StringWriter();
        System.Console.SetOut(output);
        // stdout is restored in finally even if QuitGame throws.
        try { new GameObject("Menu").AddComponent<MainMenuManager>().QuitGame(); }
        finally { System.Console.SetOut(console); }

        Assert.True(Host.quitRequested);
        Assert.Contains("Game has quit.", output.ToString());
    }

    static SettingsMenu Settings()
    {
        var settings = new GameObject("Settings").AddComponent<SettingsMenu>();
        settings.resolutionDropdown = new GameObject("Resolutions").AddComponent<TMP_Dropdown>();
        settings.FramerateDropdown = new GameObject("Framerates").AddComponent<TMP_Dropdown>();
        settings.audioMixer = new AudioMixer();
        return settings;
    }

    [Fact]
    public void J3_ResolutionDropdownListsEachSizeOnceAndApplies()
    {
        // The duplicated 1920 x 1080 entry checks that the dropdown lists each size once.
        Screen.resolutions = new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 1920, height = 1080 }, new Resolution { width = 2560, height = 1440 },
        };
        Screen.currentResolution = new Resolution { width = 1920, height = 1080 };
        SettingsMenu settings = Settings();
        Host.RunFrame();

        Assert.Equal(new[] { "1280 x 720", "1920 x 1080", "2560 x 1440" }, settings.resolutionDropdown.options.ConvertAll(o => o.text));
        // The current 1920 x 1080 is index 1 in the deduplicated list of three.
        Assert.Equal(1, settings.resolutionDropdown.value);
        // Index 2 refers to the deduplicated list, so it selects 2560 x 1440 and not the
        // duplicate.
        settings.SetResolution(2);
        Assert.Equal(2560, Screen.width);
        Assert.Equal(1440, Screen.height);
    }

    [Fact]
    public void J4_SettingsReachTheMixerQualityScreenAndFramerate()
    {
        SettingsMenu settings = Settings();
        Host.RunFrame();

        settings.SetVolume(-20f);
        settings.SetQuality(3);
        settings.SetFullScreen(false);
        settings.SetFramerate(144);
        settings.SetVsync(true);
        settings.DisableFramerateDropdown(true);
        // The mixer must expose its level under the parameter name "volume".
        Assert.True(settings.audioMixer.GetFloat("volume", out float volume) && volume == -20f);
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.False(Screen.fullScreen);
        Assert.Equal(144, Application.targetFrameRate);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.False(settings.FramerateDropdown.interactable);
        settings.SetVsync(false);
        settings.DisableFramerateDropdown(false);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.True(settings.FramerateDropdown.interactable);
    }

    static GameManager Manager(GameObject player)
    {
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.pauseScreen = new GameObject("Pause");
        // Both screens start hidden, as they would in a scene, so the tests can see them appear.
        manager.pauseScreen.SetActive(false);
        manager.gameOverScreen = new GameObject("GameOver");
        manager.gameOverCanvasGroup = manager.gameOverScreen.AddComponent<CanvasGroup>();
        manager.gameOverScreen.SetActive(false);
        manager.playerMovement = player.GetComponent<PlayerMovement>();
        manager.playerShooting = player.GetComponent<PlayerShooting>();
        return manager;
    }

    [Fact]
    public void J5_EscapePausesAndTogglesBackAndResumeButtonResumes()
    {
        GameManager manager = Manager(Player());
        Host.RunFrame();

        // A single Escape key press pauses, and the next one resumes.
        Input.PressKey(KeyCode.Escape);
        Host.RunFrame();
        Assert.True(manager.pauseScreen.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(manager.playerShooting.enabled);
        Input.PressKey(KeyCode.Escape);
        Host.RunFrame();
        Assert.False(manager.pauseScreen.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(manager.playerShooting.enabled);

        Input.PressKey(KeyCode.Escape);
        Host.RunFrame();
        // Resuming from the button must undo the same pause state that Escape sets.
        manager.ResumeGame();
        Assert.False(manager.pauseScreen.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(manager.playerShooting.enabled);
    }

    [Fact]
    public void J6_RestartReloadsTheSceneAndQuitLoadsTheMenu()
    {
        int builds = 0;
        // Each build counts itself and creates a fresh player and game manager, so reloading the
        // scene shows up as a second build.
        SceneManager.Register("MainPhase", () => { builds++; Manager(Player()); });
        SceneManager.Register("MainMenu", () => { });
        SceneManager.LoadScene("MainPhase");
        Host.RunFrame();
        // The first player is damaged, leaving it below full health when the scene is reset.
        Object.FindFirstObjectByType<PlayerHealth>().TakeDamage(3);
        Time.timeScale = 0f;

        Object.FindFirstObjectByType<GameManager>().ResetGame();
        Host.RunFrame();
        Assert.Equal(2, builds);
        Assert.Equal(1f, Time.timeScale);
        var changes = new List<(int, int)>();
        System.Action<int, int> record = (health, max) => changes.Add((health, max));
        PlayerHealth.OnHealthChanged += record;
        Box("Heart", 0f, 1f, 1f, 1f, 0, true).AddComponent<HealthItem>();
        Host.RunFrame();
        PlayerHealth.OnHealthChanged -= record;
        // The heart reports only the rebuilt player at 5 of 5, so the damaged player from the
        // first build is gone.
        Assert.Equal(new[] { (5, 5) }, changes); // only the live player heals
        // Pausing first checks that leaving from the pause screen restores time scale 1.
        Input.PressKey(KeyCode.Escape);
        Host.RunFrame();
        Object.FindFirstObjectByType<GameManager>().UnloadGameScene(); // from the pause screen
        Host.RunFrame();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Object.FindFirstObjectByType<GameManager>());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J7_GameOverFadesInAfterTheDeathAnimation(bool bossDies)
    {
        // Ground gives the player and boss somewhere to stand while the death sequence plays.
        Ground();
        GameObject player = Player();
        GameManager manager = Manager(player);
        BossController boss = Boss(player.transform);
        Host.RunFrame();

        // Either the boss takes its full health in damage, or the player takes 5, its whole health
        // as seen in J6.
        if (bossDies) boss.TakeDamage(boss.maxHealth, player.transform);
        else player.GetComponent<PlayerHealth>().TakeDamage(5);
        manager.playerMovement.Jump(Performed()); // locked
        // A jump after death must leave vertical velocity at zero.
        Assert.Equal(0f, manager.playerMovement.rb.linearVelocity.y);
        // The screen is still hidden at 2.9 s and shown by 3.5 s, partway faded in, then fully
        // opaque one second later.
        Host.Run(2.9f);
        Assert.False(manager.gameOverScreen.activeSelf);
        Host.Run(0.6f);
        Assert.True(manager.gameOverScreen.activeSelf);
        Assert.InRange(manager.gameOverCanvasGroup.alpha, 0.3f, 0.8f);
        Host.Run(1f);
        Assert.Equal(1f, manager.gameOverCanvasGroup.alpha);
    }
}
