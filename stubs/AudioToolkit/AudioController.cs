// Stand-in for ClockStone Audio Toolkit's AudioController: plays nothing, but hands out live AudioObjects.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks each handed-out object in a static list, pruned of stopped ones on every play, plus one
/// music object that the next music call stops.
/// </summary>
public class AudioController : MonoBehaviour
{
    static AudioController s_instance;
    static readonly List<AudioObject> s_playing = new List<AudioObject>();
    static AudioObject s_music;
    static string[] s_playlist = new string[0];
    static int s_playlistIndex;

    void Awake()
    {
        if (s_instance == null)
            s_instance = this;
    }

    void OnDestroy()
    {
        if ((object)s_instance == this)
            s_instance = null;
    }

    public static void ResetPlayCounts()
    {
    }

    static AudioObject Begin(string audioID)
    {
        GameObject go = new GameObject("AudioObject " + audioID);
        if (s_instance != null)
            go.transform.SetParent(s_instance.transform, false);
        AudioObject ao = go.AddComponent<AudioObject>();
        ao.Begin();
        s_playing.RemoveAll(a => a == null || !a.IsPlaying());
        s_playing.Add(ao);
        return ao;
    }

    public static AudioObject Play(string audioID)
    {
        return Begin(audioID);
    }

    public static AudioObject PlayMusic(string audioID)
    {
        StopMusic();
        s_music = Begin(audioID);
        return s_music;
    }

    public static bool StopMusic()
    {
        if (s_music == null || !s_music.IsPlaying())
            return false;
        s_music.Stop();
        s_music = null;
        return true;
    }

    public static void StopAll()
    {
        foreach (AudioObject ao in s_playing.ToArray())
            if (ao != null)
                ao.Stop();
        s_playing.Clear();
        s_music = null;
    }

    public static void SetMusicPlaylist(string[] playlist)
    {
        s_playlist = playlist ?? new string[0];
        s_playlistIndex = 0;
    }

    // Starts the playlist's next track; with an empty playlist it still returns a (silent) object.
    public static AudioObject PlayMusicPlaylist()
    {
        string id = "";
        if (s_playlist.Length > 0)
        {
            id = s_playlist[s_playlistIndex % s_playlist.Length];
            s_playlistIndex = (s_playlistIndex + 1) % s_playlist.Length;
        }
        return PlayMusic(id);
    }

    /// <summary>
    /// Empty here; the toolkit pauses the category's audio, fading it out over fadeOut.
    /// </summary>
    public static void PauseCategory(string categoryName, float fadeOut)
    {
    }

    public static void SetGlobalVolume(float volume)
    {
    }

    public static void SetCategoryVolume(string name, float volume)
    {
    }
}
