using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 11: the jobs of the main menu (J1, J2, J4, J16, J17), run through the start's builders and
// the player loop with the typed commands a player uses.
public class MainMenuJobTests
{
    static string SettingsFile()
    {
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, "GameSettings.xml"));
    }

    // The value shown on the line after a row's label, e.g. a stat row's statVal.
    static string NextLineAfter(string shown, string label)
    {
        string[] lines = shown.Split('\n');
        int i = Array.FindIndex(lines, l => l.Trim() == label);
        Assert.True(i >= 0 && i + 1 < lines.Length, label + " not shown");
        return lines[i + 1].Trim();
    }

    [Fact]
    public void J1_LoadingScreenThenMenuLicenceAcceptedAndAnEnteredKeyRefused()
    {
        string shown = StartHarness.Start("frames 2\nshow Canvas");
        Assert.Contains("LoadingText  \"Jumping", shown);

        shown = StartHarness.Run("frames 60\nclick Canvas/MainMenuPanel/EnterKeyButton\ncall Canvas/KeyEntryPanel/EulaPanel/LicenseText get_text");
        Assert.Contains(((TextAsset)Resources.Load("license")).text, shown);
        StartHarness.Run("call Canvas/KeyEntryPanel OnEulaAccepted");
        Assert.Contains("<LicenseAccepted>True</LicenseAccepted>", SettingsFile());

        shown = StartHarness.Run("click Canvas/MainMenuPanel/EnterKeyButton\nset Canvas/KeyEntryPanel/KeyInputField abcd-1234-efgh-5678\ncall Canvas/KeyEntryPanel OnKeyEntered\nshow Canvas");
        Assert.Contains("ErrorText  \"Invalid key.\"", shown);
        Assert.NotEqual("ABCD-1234-EFGH-5678", FileManager.GetKey());
        // Settings open beside the menu: without a valid key the menu stays shown.
        shown = StartHarness.Run("call MainMenu ShowSettings true\nshow Canvas");
        Assert.Contains("VersionText  \"1.0\"", shown);
        Assert.Contains("GraphicsPanel", shown);
    }

    [Fact]
    public void J2_ChangedSettingsAreWrittenAndReadBackOnTheNextStart()
    {
        string custom = Path.Combine(Path.GetTempPath(), "program-custom-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(custom);
        try
        {
            string shown = StartHarness.Start("frames 60\ncall MainMenu ShowSettings true\nset Canvas/Menu/GraphicsPanel/uiscaleSlider 8\n" +
                "call Canvas/Menu SoundPanelShow\nset Canvas/Menu/SoundPanel/musicVolumeSlider 0.3\n" +
                "call Canvas/Menu MiscPanelShow\nset Canvas/Menu/MiscPanel/dataStorageLocation " + custom + "-missing\n" +
                "set Canvas/Menu/MiscPanel/useStorageLocationToggle true\ncall Canvas/Menu/MiscPanel OnApply\nshow Canvas/Menu/MiscPanel");
            Assert.Contains("errorText  \"The folder does not exist.\"", shown);
            Assert.Equal(0, PlayerPrefs.GetInt("USEDATASTORAGELOCATION"));
            Assert.Equal(1.3f, Commands.Find("Canvas").GetComponent<CanvasScaler>().scaleFactor, 3);
            StartHarness.Run("set Canvas/Menu/MiscPanel/dataStorageLocation " + custom + "\ncall Canvas/Menu/MiscPanel OnApply\ncall Canvas/Menu ControlsPanelShow");
            string settings = SettingsFile();
            Assert.Contains("<UIScale>1.3</UIScale>", settings);
            Assert.Contains("<MusicVolume>0.3</MusicVolume>", settings);

            // The next start reads them from the file, not from what this run left in memory.
            GameSettings.uiscale = 1f;
            GameSettings.musicVolume = 1f;
            shown = StartHarness.Start("frames 60\ncall MainMenu ShowSettings true\ncall Canvas/Menu SoundPanelShow\nshow Canvas/Menu/SoundPanel\n" +
                "call Canvas/Menu MiscPanelShow\ncall Canvas/Menu/MiscPanel/dataStorageLocation get_text\ncall Canvas/Menu/MiscPanel/useStorageLocationToggle get_isOn");
            Assert.Contains("musicVolumeText  \"30%\"", shown);
            Assert.Contains(custom + "\nTrue", shown);
            Assert.Equal(1.3f, Commands.Find("PerspectiveCanvas").GetComponent<CanvasScaler>().scaleFactor, 3);
            Assert.StartsWith(custom, FileManager.GetBaseDataDir());
        }
        finally
        {
            PlayerPrefs.DeleteKey("USEDATASTORAGELOCATION");
            PlayerPrefs.DeleteKey("DATASTORAGELOCATION");
            FileManager.RefreshPlayerPrefs();
            GameSettings.uiscale = 1f;
            GameSettings.Write();
            Directory.Delete(custom, true);
        }
    }

    [Fact]
    public void J4_CodexOpensPagesAndEngageRecordsTheAchievement()
    {
        File.Delete(FileManager.GetBaseDataDir() + "ach_stat.dat");
        MissionCompletionStats.SetData("15Story", 9000);   // the story completion the Codex needs, in mcs.dat
        string shown = StartHarness.Start("frames 60\ncall MainMenu ShowMissions true\nshow PerspectiveCanvas/ModalStoryPanel/Spinner/Panel17");
        Assert.DoesNotContain("LockCover", shown);

        shown = StartHarness.Run("call PerspectiveCanvas/ModalStoryPanel/Spinner/Panel17/Codex LaunchMission\nframes 5\nshow Canvas\ncall Canvas/CodexPanel/CodexText get_text");
        Assert.Contains("Page0", shown);
        Assert.DoesNotContain("PrevButton", shown);
        Assert.Contains(((TextAsset)Resources.Load("Codex")).text, shown);
        shown = StartHarness.Run("call Canvas/CodexPanel OnNextClicked\ncall Canvas/CodexPanel OnNextClicked\nshow Canvas");
        Assert.Contains("Page2", shown);
        Assert.Contains("EngageButton", shown);
        shown = StartHarness.Run("call Canvas/CodexPanel OnPrevClicked\nshow Canvas");
        Assert.Contains("Page1", shown);
        Assert.DoesNotContain("EngageButton", shown);

        shown = StartHarness.Run("call Canvas/CodexPanel OnNextClicked\ncall Canvas/CodexPanel OnEngageClicked\nframes 60\nshow PerspectiveCanvas");
        Assert.Contains("ModalStoryPanel", shown);
        Assert.True(MissionCompletionStats.IsMissionComplete("Codex"));
        // A new start loads ach_stat.dat with the Codex achievement in it.
        StartHarness.Start("frames 60");
        Assert.True(Achievements.instance.GetAchievementRecord(Achievements.Achievement.ACH_17).achieved);
    }

    [Fact]
    public void J16_AchievementsPanelShowsTheSavedStatsAndZerosWithoutAFile()
    {
        File.Delete(FileManager.GetBaseDataDir() + "ach_stat.dat");
        string shown = StartHarness.Start("frames 60\ncall MainMenu ShowAchievements true\nshow Canvas/AchievementsPanel");
        Assert.Equal("statVal  \"0\"", NextLineAfter(shown, "statName  \"Red ships destroyed\""));
        Assert.Equal("progressText  \"0%\"", NextLineAfter(shown, "progressContainer"));

        Achievements.instance.SetStat("STAT_REDSHIPSDESTROYED", 7);
        Achievements.instance.SetStat("STAT_STORYMISSIONSCOMPLETED", 2);
        Achievements.instance.UnlockAchievement(Achievements.Achievement.ACH_16, true);
        SaveGameManager.SaveAchievementsAndStats();
        shown = StartHarness.Start("frames 60\ncall MainMenu ShowAchievements true\nshow Canvas/AchievementsPanel");
        Assert.Equal("statVal  \"7\"", NextLineAfter(shown, "statName  \"Red ships destroyed\""));
        Assert.Equal("statVal  \"0\"", NextLineAfter(shown, "statName  \"Blue ships lost\""));
        Assert.Equal("progressText  \"11%\"", NextLineAfter(shown, "progressContainer"));
        Assert.Contains("achievementName  \"Epilogue\"", shown);
        // An earned achievement shows its colour icon, one not yet earned its greyscale one.
        AchievementRow[] rows = Commands.Find("Canvas/AchievementsPanel").GetComponentsInChildren<AchievementRow>();
        Assert.Equal("ACH_16", Array.Find(rows, r => r.achievementName.text == "Story 15").image.sprite.name);
        Assert.Equal("ACH_18_BW", Array.Find(rows, r => r.achievementName.text == "Story 16").image.sprite.name);
    }

    [Fact]
    public void J17_CreditsOpenFromResourcesAndCloseAndTheHowToOpens()
    {
        string shown = StartHarness.Start("frames 60\ncall MainMenu ShowCredits true\nframes 5\nshow PerspectiveOverlayCanvas\nshow AudioController");
        Assert.Contains("CreditsPanel(Clone)", shown);
        Assert.Contains("Credits0  \"Credits\"", shown);
        Assert.Contains("AudioObject Credits", shown);

        shown = StartHarness.Run("call PerspectiveOverlayCanvas/CreditsPanelHolder/CreditsPanel(Clone) OnCloseClicked\nshow");
        Assert.DoesNotContain("CreditsPanel(Clone)", shown);
        Assert.Contains("VersionText  \"1.0\"", shown);

        shown = StartHarness.Run("call MainMenu ShowHowTo true\nshow Canvas");
        Assert.Contains("HowToPanel", shown);
        Assert.DoesNotContain("MainMenuPanel", shown);
    }
}
