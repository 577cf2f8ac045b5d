using UnityEngine;

/// <summary>
/// Volumes over the audio toolkit: the global volume and the "Music" category volume (0..1), a
/// music mute before the mission-end jingle, and the per-sound play counts that a mission start
/// clears.
/// </summary>
public static class SoundManager
{
    public static void SetGlobalVolume(float volume)
    {
        AudioController.SetGlobalVolume(Mathf.Clamp01(volume));
    }

    public static void SetMusicVolume(float volume)
    {
        AudioController.SetCategoryVolume("Music", Mathf.Clamp01(volume));
    }

    /// <summary>
    /// Stops the music, so the mission-complete sound plays alone.
    /// </summary>
    public static void MuteMusic()
    {
        AudioController.StopMusic();
    }

    public static void ResetCounts()
    {
        AudioController.ResetPlayCounts();
    }
}
