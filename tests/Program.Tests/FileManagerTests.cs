using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A custom data folder set in the settings' misc panel replaces the default base folder
// while it exists; once it is gone the default under Application.persistentDataPath is used again.
public class FileManagerTests
{
    [Fact]
    public void CustomDataFolderIsKeptAndFallsBackWhenGone()
    {
        PlayerLoop.Reset();
        string custom = Path.Combine(Path.GetTempPath(), "program-tests-custom-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(custom);
        try
        {
            // The misc settings panel as its Apply button uses it (inactive: OnEnable not wanted here).
            GameObject panel = new GameObject("MiscMenu");
            panel.SetActive(false);
            MiscMenuManager misc = panel.AddComponent<MiscMenuManager>();
            misc.dataStorageLocation = new GameObject("Location").AddComponent<InputField>();
            misc.useStorageLocationToggle = new GameObject("Use").AddComponent<Toggle>();
            misc.errorText = new GameObject("Error");
            misc.dataStorageLocation.text = custom;
            misc.useStorageLocationToggle.isOn = true;
            misc.OnApply();

            Assert.Equal(custom, PlayerPrefs.GetString("DATASTORAGELOCATION"));
            Assert.Equal(1, PlayerPrefs.GetInt("USEDATASTORAGELOCATION"));
            Assert.Equal(custom + "/", FileManager.GetBaseDataDir());
            Assert.True(Directory.Exists(FileManager.GetShipsDir()));
            Assert.StartsWith(custom + "/", FileManager.GetShipsDir());

            Directory.Delete(custom, true);
            string platform = Application.persistentDataPath + "/";
            Assert.Equal(platform, FileManager.GetBaseDataDir());
            Assert.StartsWith(platform, FileManager.GetShipsDir());
            Assert.False(Directory.Exists(custom));
        }
        finally
        {
            PlayerPrefs.SetInt("USEDATASTORAGELOCATION", 0);
            FileManager.RefreshPlayerPrefs();
            if (Directory.Exists(custom))
                Directory.Delete(custom, true);
            PlayerLoop.Reset();
        }
    }
}
