/*
 * Handlers for a settings screen. Start fills the resolution dropdown, and each other method
 * applies one value to the screen, quality settings, mixer or frame rate. SetResolution relies on
 * the array built in Start, where dropdown indexes match array indexes.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    public AudioMixer audioMixer;
    public TMP_Dropdown resolutionDropdown;
    public TMP_Dropdown FramerateDropdown;

    Resolution[] resolutions;

    private void Start()
    {
        // Copying only width and height leaves the other fields at their defaults, so modes that
        // differ only in refresh rate become equal and Distinct keeps one entry per size. For
        // example, 1920x1080 at 60 Hz and at 144 Hz give a single entry.
        resolutions = Screen.resolutions.Select(resolution => new Resolution
        {
            width = resolution.width,
            height = resolution.height
        }).Distinct().ToArray();
        resolutionDropdown.ClearOptions();

        var resolutionOptions = new System.Collections.Generic.List<string>();
        // Stays 0 when no entry matches the current screen size, which selects the first option.
        int currentResolutionIndex = 0;
        for (var i = 0; i < resolutions.Length; i++)
        {
            string option = resolutions[i].width + " x " + resolutions[i].height;
            resolutionOptions.Add(option);

            if (resolutions[i].width == Screen.currentResolution.width)
            {
                if (resolutions[i].height == Screen.currentResolution.height)
                {
                    currentResolutionIndex = i;
                }
            }
        }
        resolutionDropdown.AddOptions(resolutionOptions);
        resolutionDropdown.value = currentResolutionIndex;
        resolutionDropdown.RefreshShownValue();
    }

    public void SetResolution(int resolutionIndex)
    {
        // The index must come from the dropdown, which lists the same entries in the same order as
        // the array.
        Resolution resolution = resolutions[resolutionIndex];
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
    }

    public void SetVolume(float volume)
    {
        // Writes the value as is to the mixer's exposed parameter named "volume".
        audioMixer.SetFloat("volume", volume);
    }

    public void SetQuality(int index)
    {
        QualitySettings.SetQualityLevel(index);
    }

    public void SetFullScreen(bool isFullscreen)
    {
        Screen.fullScreen = isFullscreen;
    }

    public void SetVsync(bool vsync)
    {
        // 1 waits for every screen refresh and 0 turns sync off. While this is nonzero, Unity
        // ignores Application.targetFrameRate.
        if (vsync) QualitySettings.vSyncCount = 1;
        else QualitySettings.vSyncCount = 0;
    }

    public void DisableFramerateDropdown(bool isDisabled)
    {
        if (isDisabled) FramerateDropdown.interactable = false;
        else FramerateDropdown.interactable = true;
    }

    public void SetFramerate(int targetFPS)
    {
        //Sets framerate to dropdown value
        Application.targetFrameRate = targetFPS;
    }
}
