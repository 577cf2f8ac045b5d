using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Key auto-repeat and the system clipboard.
/// </summary>
public static class KeyboardUtil
{
    // Seconds a key is held before it starts repeating, and between repeats.
    public const float REPEAT_DELAY = 0.5f;
    public const float REPEAT_INTERVAL = 0.05f;

    // Time of the next repeat for each held key.
    private static Dictionary<KeyCode, float> nextRepeat = new Dictionary<KeyCode, float>();

    /// <summary>
    /// True on the frame the key goes down, then again every REPEAT_INTERVAL once it has been
    /// held for REPEAT_DELAY.
    /// </summary>
    public static bool GetKeyDownRepeat(KeyCode k)
    {
        if (Input.GetKeyDown(k))
        {
            nextRepeat[k] = Time.time + REPEAT_DELAY;
            return true;
        }
        float next;
        if (Input.GetKey(k) && nextRepeat.TryGetValue(k, out next) && Time.time >= next)
        {
            nextRepeat[k] = Time.time + REPEAT_INTERVAL;
            return true;
        }
        return false;
    }

    public static void ClipboardCopy(string s)
    {
        GUIUtility.systemCopyBuffer = s;
    }

    public static string ClipboardPaste()
    {
        return GUIUtility.systemCopyBuffer;
    }
}
