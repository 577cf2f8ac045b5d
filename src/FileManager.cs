using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Every folder the game keeps data in, and the small key files. Each folder is returned ending in
/// a separator (callers append file names) and is created when it is asked for.
/// The default base folder is Application.persistentDataPath. A custom folder can replace it
/// (PlayerPrefs USEDATASTORAGELOCATION / DATASTORAGELOCATION), but only while that folder exists.
/// </summary>
public static class FileManager
{
    static bool prefsRead = false;
    static bool useCustomLocation = false;
    static string customLocation = string.Empty;

    // Set by SaveCNKey when it really appended a line, so RemoveLastCNKey only undoes that line.
    static string lastAddedCNKey = null;

    const string KEY_FILE = "key.txt";
    const string CNKEYS_FILE = "cnkeys.txt";

    public static void RefreshPlayerPrefs()
    {
        useCustomLocation = PlayerPrefs.HasKey("USEDATASTORAGELOCATION") && PlayerPrefs.GetInt("USEDATASTORAGELOCATION") > 0;
        customLocation = PlayerPrefs.HasKey("DATASTORAGELOCATION") ? PlayerPrefs.GetString("DATASTORAGELOCATION") : string.Empty;
        if (customLocation == null)
        {
            customLocation = string.Empty;
        }
        customLocation = customLocation.Trim();
        prefsRead = true;
    }

    static string WithSeparator(string dir)
    {
        if (!dir.EndsWith("/") && !dir.EndsWith("\\"))
        {
            dir += "/";
        }
        return dir;
    }

    static string Ensure(string dir)
    {
        dir = WithSeparator(dir);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// The default data folder of this platform.
    /// </summary>
    public static string GetPlatformBaseDir()
    {
        return Ensure(Application.persistentDataPath);
    }

    /// <summary>
    /// The custom folder when it is switched on and still exists, else the platform folder.
    /// </summary>
    public static string GetBaseDataDir()
    {
        if (!prefsRead)
        {
            RefreshPlayerPrefs();
        }
        if (useCustomLocation && customLocation.Length > 0 && Directory.Exists(customLocation))
        {
            return WithSeparator(customLocation);
        }
        return GetPlatformBaseDir();
    }

    /// <summary>
    /// Where GameSettings.xml and the controls file live. Always the platform folder, so the
    /// settings are found before any custom location is known.
    /// </summary>
    public static string GetAppDataDir()
    {
        return GetPlatformBaseDir();
    }

    public static string GetMissionHeapDir()
    {
        return Ensure(GetBaseDataDir() + "missionheap");
    }

    /// <summary>
    /// Saves of one mission: saves/category/uid/. The folder is only created when create is true
    /// (when saving); readers check Directory.Exists themselves.
    /// </summary>
    public static string GetSavesDir(string saveUID, GameSpace.CATEGORY category, bool create = false)
    {
        string dir = GetBaseDataDir() + "saves/" + category.ToString().ToLower() + "/" + saveUID + "/";
        if (create)
        {
            Directory.CreateDirectory(dir);
        }
        return dir;
    }

    public static string GetShipsDir()
    {
        return Ensure(GetBaseDataDir() + "ships");
    }

    public static string GetMissionInventoryDir()
    {
        return Ensure(GetBaseDataDir() + "missioninventory");
    }

    public static string GetEditorBaseDir()
    {
        return Ensure(GetBaseDataDir() + "editor");
    }

    /// <summary>
    /// The log file that script PRINT output is appended to.
    /// </summary>
    public static string GetPrintFile()
    {
        return GetBaseDataDir() + "print.txt";
    }

    /// <summary>
    /// A new .jpg path in screenshots/ that does not exist yet.
    /// </summary>
    public static string GetScreenShotFileName()
    {
        string dir = Ensure(GetBaseDataDir() + "screenshots");
        string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        string path = dir + "screenshot_" + stamp + ".jpg";
        int n = 1;
        while (File.Exists(path))
        {
            path = dir + "screenshot_" + stamp + "_" + n + ".jpg";
            n++;
        }
        return path;
    }

    #region Keys

    /// <summary>
    /// The stored game key, or an empty string when none was saved.
    /// </summary>
    public static string GetKey()
    {
        string path = GetAppDataDir() + KEY_FILE;
        try
        {
            if (File.Exists(path))
            {
                return File.ReadAllText(path).Trim().ToUpper();
            }
        }
        catch (Exception e)
        {
            Debug.Log("GetKey: " + e.Message);
        }
        return string.Empty;
    }

    public static void SaveKey(string key)
    {
        try
        {
            File.WriteAllText(GetAppDataDir() + KEY_FILE, key);
        }
        catch (Exception e)
        {
            Debug.Log("SaveKey: " + e.Message);
        }
    }

    /// <summary>
    /// The CN keys, one a line, or null when there is no key file.
    /// </summary>
    public static string[] GetCNKeys()
    {
        string path = GetAppDataDir() + CNKEYS_FILE;
        try
        {
            if (File.Exists(path))
            {
                return File.ReadAllLines(path);
            }
        }
        catch (Exception e)
        {
            Debug.Log("GetCNKeys: " + e.Message);
        }
        return null;
    }

    public static bool HasCNKey(string key)
    {
        string[] keys = GetCNKeys();
        if (keys == null || key == null)
        {
            return false;
        }
        string k = key.Trim();
        foreach (string line in keys)
        {
            if (line.Trim() == k)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends the key as a new line, unless it is stored already.
    /// </summary>
    public static void SaveCNKey(string key)
    {
        lastAddedCNKey = null;
        if (key == null || key.Trim() == string.Empty || HasCNKey(key))
        {
            return;
        }
        try
        {
            File.AppendAllText(GetAppDataDir() + CNKEYS_FILE, key.Trim() + "\n");
            lastAddedCNKey = key.Trim();
        }
        catch (Exception e)
        {
            Debug.Log("SaveCNKey: " + e.Message);
        }
    }

    /// <summary>
    /// Takes back the line that the last SaveCNKey appended (after a refused submit).
    /// </summary>
    public static void RemoveLastCNKey()
    {
        if (lastAddedCNKey == null)
        {
            return;
        }
        string[] keys = GetCNKeys();
        if (keys == null)
        {
            lastAddedCNKey = null;
            return;
        }
        List<string> lines = new List<string>(keys);
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            if (lines[i].Trim() == lastAddedCNKey)
            {
                lines.RemoveAt(i);
                break;
            }
        }
        try
        {
            string text = lines.Count > 0 ? string.Join("\n", lines.ToArray()) + "\n" : string.Empty;
            File.WriteAllText(GetAppDataDir() + CNKEYS_FILE, text);
        }
        catch (Exception e)
        {
            Debug.Log("RemoveLastCNKey: " + e.Message);
        }
        lastAddedCNKey = null;
    }

    #endregion

    #region Scripts

    /// <summary>
    /// dir is a map folder; its scripts are in dir/scripts/.
    /// </summary>
    public static bool ScriptExists(string dir, string fileName)
    {
        return File.Exists(WithSeparator(dir) + "scripts/" + fileName);
    }

    public static void CreateScript(string dir, string fileName, string contents)
    {
        string scriptsDir = WithSeparator(dir) + "scripts/";
        try
        {
            Directory.CreateDirectory(scriptsDir);
            File.WriteAllText(scriptsDir + fileName, contents);
        }
        catch (Exception e)
        {
            Debug.Log("CreateScript: " + e.Message);
        }
    }

    #endregion
}
