using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Menus, settings and game flow: J1-J7.</summary>
public class MenuTests : SceneTest
{
    [Fact]
    public void J1_StartGameLoadsMainPhaseAtFullSpeed()
    {
        bool built = false;
        SceneManager.Register("MainPhase", () => built = true);
        var menu = new GameObject("Menu").AddComponent<MainMenuManager>();
        Time.timeScale = 0f;

        menu.StartGame();
        Host.RunFrame();

        Assert.True(built);
        Assert.Equal("MainPhase", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(menu == null);
    }
}
