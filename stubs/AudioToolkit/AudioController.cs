// Stand-in for ClockStone Audio Toolkit's AudioController: plays nothing, but hands out live AudioObjects and counts plays.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
    static AudioController s_instance;
    static readonly Dictionary<string, int> s_playCounts = new Dictionary<string, int>();
    static readonly List<AudioObject> s_playing = new List<AudioObject>();
    static AudioObject s_music;
    static string[] s_playlist = new string[0];
    static int s_playlistIndex;
    static float s_globalVolume = 1f;
    static readonly Dictionary<string, float> s_categoryVolume = new Dictionary<string, float>();
    static readonly HashSet<string> s_pausedCategories = new HashSet<string>();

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

    // How often Play, PlayMusic or PlayMusicPlaylist started the sound with this id.
    public static void ResetPlayCounts()
    {
        s_playCounts.Clear();
    }

    public static int PlayCount(string audioID)
    {
        int n;
        return s_playCounts.TryGetValue(audioID, out n) ? n : 0;
    }

    static AudioObject Begin(string audioID, Transform parent)
    {
        int n;
        s_playCounts.TryGetValue(audioID, out n);
        s_playCounts[audioID] = n + 1;
        GameObject go = new GameObject("AudioObject " + audioID);
        if (parent == null && s_instance != null)
            parent = s_instance.transform;
        if (parent != null)
            go.transform.SetParent(parent, false);
        AudioObject ao = go.AddComponent<AudioObject>();
        ao.Begin(audioID);
        s_playing.RemoveAll(a => a == null || !a.IsPlaying());
        s_playing.Add(ao);
        return ao;
    }

    public static AudioObject Play(string audioID)
    {
        return Begin(audioID, null);
    }

    public static AudioObject Play(string audioID, Transform parentObj)
    {
        return Begin(audioID, parentObj);
    }

    public static AudioObject PlayMusic(string audioID)
    {
        StopMusic();
        s_music = Begin(audioID, null);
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

    public static void PauseCategory(string categoryName, float fadeOut)
    {
        s_pausedCategories.Add(categoryName);
    }

    public static void UnpauseCategory(string categoryName)
    {
        s_pausedCategories.Remove(categoryName);
    }

    public static bool IsCategoryPaused(string categoryName)
    {
        return s_pausedCategories.Contains(categoryName);
    }

    public static void SetGlobalVolume(float volume)
    {
        s_globalVolume = Mathf.Clamp01(volume);
    }

    public static float GetGlobalVolume()
    {
        return s_globalVolume;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        s_categoryVolume[name] = Mathf.Clamp01(volume);
    }

    public static float GetCategoryVolume(string name)
    {
        float v;
        return s_categoryVolume.TryGetValue(name, out v) ? v : 1f;
    }
}
