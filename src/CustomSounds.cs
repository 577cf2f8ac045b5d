/*
 * Plays sounds by short names through AudioController and lists the names that can be chosen.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomSounds : MonoBehaviour
{
    public const int NUM_EXPLOSIONS = 12;
    public const int NUM_WEAPONS = 34;
    public const int NUM_MISC = 39;
    public const int NUM_RETRO = 27;

    static Dictionary<string, string> builtin_sounds = new Dictionary<string, string>
    {
        {"JumpIn", "WarpIn"},
        {"JumpOut", "WarpOut"},
    };

    public static void Play(string sound)
    {
        // Null or empty names are ignored. JumpIn and JumpOut map to built-in clip names; any
        // other name is played with a Custom prefix, so Explosion3 plays CustomExplosion3.
        if (sound == null || sound == string.Empty) return;
        if (builtin_sounds.ContainsKey(sound))
        {
            AudioController.Play(builtin_sounds[sound]);
        }
        else
        {
            AudioController.Play("Custom" + sound);
        }
    }

    /// <summary>
    /// Returns the 112 generated names, Explosion0 to Retro26 in group order, followed by the two
    /// built-in keys, 114 in all.
    /// </summary>
    public static List<string> GetSoundList()
    {
        var list = new List<string>();
        for (int i = 0; i < NUM_EXPLOSIONS; i++)
        {
            list.Add("Explosion" + i);
        }
        for (int i = 0; i < NUM_WEAPONS; i++)
        {
            list.Add("Weapons" + i);
        }
        for (int i = 0; i < NUM_MISC; i++)
        {
            list.Add("Misc" + i);
        }
        for (int i = 0; i < NUM_RETRO; i++)
        {
            list.Add("Retro" + i);
        }
        foreach (var sound in builtin_sounds)
        {
            list.Add(sound.Key);
        }
        return list;
    }
}
