/*
 * Binds the master and music volume sliders to GameSettings. OnEnable copies the stored volumes
 * into the sliders. Each change handler applies the slider value to SoundManager, stores the value
 * it was passed, writes the settings and updates the percentage labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundMenuManager : MonoBehaviour
{
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Text masterVolumeText;
    public Text musicVolumeText;

    public void OnEnable()
    {
        masterVolumeSlider.value = GameSettings.globalVolume;
        musicVolumeSlider.value = GameSettings.musicVolume;
        SetText();
    }

    void SetText()
    {
        // The value is scaled by 100 and rounded; for example, 0.456 shows as 46%.
        masterVolumeText.text = Mathf.RoundToInt(masterVolumeSlider.value * 100f).ToString() + "%";
        musicVolumeText.text = Mathf.RoundToInt(musicVolumeSlider.value * 100f).ToString() + "%";
    }

    public void OnMasterVolumeChange(float val)
    {
        // Uses the slider's own value for the sound and the event argument for storage; the two
        // match when the slider raised the event.
        SoundManager.SetGlobalVolume(masterVolumeSlider.value);
        GameSettings.globalVolume = val;
        GameSettings.Write();
        SetText();
    }

    public void OnMusicVolumeChange(float val)
    {
        SoundManager.SetMusicVolume(musicVolumeSlider.value);
        GameSettings.musicVolume = val;
        GameSettings.Write();
        SetText();
    }
}
