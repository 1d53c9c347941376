/*
 * Menu button handlers: one loads the "MainPhase" scene with time at normal speed, the other quits
 * the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    public void StartGame()
    {
        SceneManager.LoadScene("MainPhase");
        Time.timeScale = 1;
    }

    public void QuitGame()
    {
        Application.Quit();
        Debug.Log("Game has quit.");
    }
}
