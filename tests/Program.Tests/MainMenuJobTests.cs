/*
 * Runs the main menu end to end through StartHarness. Start begins a new game start and runs a
 * command script; Run continues the same session. Commands are newline-separated lines such as
 * frames N, click path, set path value, call path method and show path, and the printed output is
 * searched. State on disk (GameSettings.xml, PlayerPrefs, ach_stat.dat, mcs.dat) outlives each
 * Start, which is how the tests check what was saved. Tests that need a clean state delete the
 * file first, and the settings test puts its prefs, settings and resolution back in finally.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The jobs of the main menu, run through the start's builders and
// the player loop with the typed commands a player uses.
public class MainMenuJobTests
{
    /// <summary>
    /// Path prefix of the menu buttons, joined to a button name in click commands.
    /// </summary>
    const string Buttons = "Canvas/MainMenuPanel/MenuButtons/";
    /// <summary>
    /// Path of the instantiated credits panel. The "(Clone)" suffix is the name Unity gives an
    /// instantiated prefab.
    /// </summary>
    const string Credits = "PerspectiveOverlayCanvas/CreditsPanelHolder/CreditsPanel(Clone)";
    /// <summary>
    /// Reads the settings as written to disk, so assertions check the file rather than the values
    /// held in memory.
    /// </summary>
    static string SettingsFile()
    {
        return File.ReadAllText(Path.Combine(Application.persistentDataPath, "GameSettings.xml"));
    }

    // The value shown on the line after a row's label, e.g. a stat row's statVal.
    static string NextLineAfter(string shown, string label)
    {
        string[] lines = shown.Split('\n');
        // Output lines are indented by depth, so labels are compared after trimming, and the first
        // match wins. The assert fails when the label is missing or is the last line.
        int i = Array.FindIndex(lines, l => l.Trim() == label);
        Assert.True(i >= 0 && i + 1 < lines.Length, label + " not shown");
        return lines[i + 1].Trim();
    }

    [Fact]
    public void LoadingScreenThenMenuLicenceAcceptedAndAnEnteredKeyRefused()
    {
        // Only two frames in, the loading text is still on the Canvas.
        string shown = StartHarness.Start("frames 2\nshow Canvas");
        Assert.Contains("LoadingText  \"Jumping", shown);

        // Run continues the same session, so after 60 more frames the menu's key button is there
        // to click.
        shown = StartHarness.Run("frames 60\nclick Canvas/MainMenuPanel/EnterKeyButton\ncall Canvas/KeyEntryPanel/EulaPanel/LicenseText get_text");
        // The licence panel shows the license text asset word for word.
        Assert.Contains(((TextAsset)Resources.Load("license")).text, shown);
        StartHarness.Run("click Canvas/KeyEntryPanel/EulaPanel/AcceptButton");
        // Accepting writes LicenseAccepted to the settings file at once.
        Assert.Contains("<LicenseAccepted>True</LicenseAccepted>", SettingsFile());

        shown = StartHarness.Run("click Canvas/MainMenuPanel/EnterKeyButton\nset Canvas/KeyEntryPanel/KeyInputField abcd-1234-efgh-5678\nshow Canvas");
        Assert.Contains("ErrorText  \"Invalid key.\"", shown);
        // A malformed key shows the error and is not stored in its upper-cased form.
        Assert.NotEqual("ABCD-1234-EFGH-5678", FileManager.GetKey());
        // Settings open beside the menu: without a valid key the menu stays shown.
        shown = StartHarness.Run("click " + Buttons + "SettingsButton\nshow Canvas");
        // VersionText still on the Canvas shows the menu panel stayed next to the settings.
        Assert.Contains("VersionText  \"1.0\"", shown);
        Assert.Contains("GraphicsPanel", shown);

        // A locked story card's cover (6Story: the demo's) takes the click on its launch button; the first mission launches.
        const string Cards = "PerspectiveCanvas/ModalStoryPanel/Spinner/";
        shown = StartHarness.Run("click " + Buttons + "MissionsButton\nshow " + Cards + "Panel6\nclick " + Cards + "Panel6/6Story/LaunchButton\nshow");
        Assert.Contains("LockCover", shown);
        Assert.Contains("ModalStoryPanel", shown);
        // Panel1's card has no lock cover. Its click closes the modal and sets the mission to
        // load.
        shown = StartHarness.Run("click " + Cards + "Panel1/1Story/LaunchButton\nshow");
        Assert.DoesNotContain("ModalStoryPanel", shown);
        Assert.Equal("1Story", GameSpace.fileToLoad);

        // A new start brings the menu back after the launch. quitRequested is reset so later tests
        // don't see it.
        StartHarness.Start("frames 60\nclick " + Buttons + "QuitButton");
        Assert.True(Application.quitRequested);
        Application.quitRequested = false;
    }

    [Fact]
    public void ChangedSettingsAreWrittenAndReadBackOnTheNextStart()
    {
        // A real folder for the data location. The same path with "-missing" appended is tried
        // first to trigger the does-not-exist error.
        string custom = Path.Combine(Path.GetTempPath(), "program-custom-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(custom);
        try
        {
            // Apply without a window size picked keeps the window ("Current", the list's first item).
            int width = Screen.width;
            StartHarness.Start("frames 60\nclick " + Buttons + "SettingsButton\nclick Canvas/Menu/GraphicsPanel/ApplyButton");
            Assert.Equal(width, Screen.width);
            // Graphics: a window size picked from its list, health colouring and discrete (not creepify) are applied; lean and UI scale are kept at once.
            string shown = StartHarness.Run("set Canvas/Menu/GraphicsPanel/uiscaleSlider 8\n" +
                "click Canvas/Menu/GraphicsPanel/windowResloutionComboBox/comboBoxChoice\nclick Canvas/Menu/GraphicsPanel/windowResloutionComboBox/itemsList/itemsPanel/ComboBoxItem(Clone)#2\nset Canvas/Menu/GraphicsPanel/particleColoringHealthToggle true\n" +
                "set Canvas/Menu/GraphicsPanel/particleRenderingDiscreteToggle true\nset Canvas/Menu/GraphicsPanel/uileanSlider 30\nclick Canvas/Menu/GraphicsPanel/ApplyButton\n" +
                "click Canvas/Menu/SoundButton\nset Canvas/Menu/SoundPanel/musicVolumeSlider 0.3\n" +
                "click Canvas/Menu/MiscButton\nset Canvas/Menu/MiscPanel/dataStorageLocation " + custom + "-missing\n" +
                "set Canvas/Menu/MiscPanel/useStorageLocationToggle true\nclick Canvas/Menu/MiscPanel/ApplyButton\nshow Canvas/Menu/MiscPanel");
            // The missing folder is refused: the error text shows and the use flag stays 0.
            Assert.Contains("errorText  \"The folder does not exist.\"", shown);
            Assert.Equal(0, PlayerPrefs.GetInt("USEDATASTORAGELOCATION"));
            // Slider value 8 becomes a canvas scale factor of 1.3, the same value the settings
            // file records below.
            Assert.Equal(1.3f, Commands.Find("Canvas").GetComponent<CanvasScaler>().scaleFactor, 3);
            // The combo box item picked gives a window 1280 wide, which is also written as
            // WindowWidth.
            Assert.Equal(1280, Screen.width);
            // With the existing folder, Apply succeeds. Opening Controls afterwards shows the
            // settings menu still works.
            StartHarness.Run("set Canvas/Menu/MiscPanel/dataStorageLocation " + custom + "\nclick Canvas/Menu/MiscPanel/ApplyButton\nclick Canvas/Menu/ControlsButton");
            Assert.True(Commands.Find("Canvas/Menu/ControlsPanel").activeSelf);
            string settings = SettingsFile();
            Assert.Contains("<UIScale>1.3</UIScale>", settings);
            Assert.Contains("<MusicVolume>0.3</MusicVolume>", settings);
            Assert.Contains("<WindowWidth>1280</WindowWidth>", settings);
            // The lean slider was set to 30 and is stored negated, as -30.
            Assert.Contains("<UILean>-30</UILean>", settings);
            // Discrete particle rendering is stored as Creepified False.
            Assert.Contains("<Creepified>False</Creepified>", settings);
            Assert.Contains("<HealthColoring>True</HealthColoring>", settings);

            // The next start reads them from the file, not from what this run left in memory.
            GameSettings.uiscale = 1f;
            GameSettings.musicVolume = 1f;
            GameSettings.uilean = -45f;
            shown = StartHarness.Start("frames 60\nclick " + Buttons + "SettingsButton\n" +
                "click Canvas/Menu/SoundButton\nshow Canvas/Menu/SoundPanel\nclick Canvas/Menu/MiscButton\ncall Canvas/Menu/MiscPanel/dataStorageLocation get_text\ncall Canvas/Menu/MiscPanel/useStorageLocationToggle get_isOn");
            // The start set uilean from the file, overwriting the -45 put in memory just before.
            Assert.Equal(-30f, GameSettings.uilean);
            Assert.Contains("musicVolumeText  \"30%\"", shown);
            // Each call prints its result on its own line, so the folder path and the toggle's
            // True appear one after the other.
            Assert.Contains(custom + "\nTrue", shown);
            // PerspectiveCanvas shows the restored 1.3 scale reaches a second canvas too.
            Assert.Equal(1.3f, Commands.Find("PerspectiveCanvas").GetComponent<CanvasScaler>().scaleFactor, 3);
            Assert.StartsWith(custom, FileManager.GetBaseDataDir());
        }
        finally
        {
            // finally puts back fixed values for everything this test persisted: prefs, the
            // settings file through Write, and the resolution. The temporary folder is also
            // removed.
            PlayerPrefs.DeleteKey("USEDATASTORAGELOCATION");
            PlayerPrefs.DeleteKey("DATASTORAGELOCATION");
            FileManager.RefreshPlayerPrefs();
            GameSettings.uiscale = 1f;
            GameSettings.uilean = -45f;
            GameSettings.creepified = true;
            GameSettings.healthColoring = false;
            GameSettings.Write();
            Screen.SetResolution(1920, 1080, false);
            Directory.Delete(custom, true);
        }
    }

    [Fact]
    public void CodexAndEpilogueOpenPagesAndEngageRecordsTheAchievement()
    {
        // With no achievements file, ACH_17 and ACH_19 can only come from this test's engages.
        File.Delete(FileManager.GetBaseDataDir() + "ach_stat.dat");
        MissionCompletionStats.SetData("15Story", 9000);   // the story completion the Codex needs, in mcs.dat
        MissionCompletionStats.SetData("16Story", 9000);   // and the one the Epilogue needs
        string shown = StartHarness.Start("frames 60\nclick " + Buttons + "MissionsButton\nshow PerspectiveCanvas/ModalStoryPanel/Spinner/Panel17");
        // Panel17 holds the Codex card. With 15Story complete it has no lock cover.
        Assert.DoesNotContain("LockCover", shown);

        // Five frames let the Codex panel open. Its first page has no Prev button and shows the
        // Codex text asset.
        shown = StartHarness.Run("click PerspectiveCanvas/ModalStoryPanel/Spinner/Panel17/Codex/LaunchButton\nframes 5\nshow Canvas\ncall Canvas/CodexPanel/CodexText get_text");
        Assert.Contains("Page0", shown);
        Assert.DoesNotContain("PrevButton", shown);
        Assert.Contains(((TextAsset)Resources.Load("Codex")).text, shown);
        // Two Nexts reach Page2, where Engage appears. One Prev back to Page1 hides it again.
        shown = StartHarness.Run("click Canvas/CodexPanel/NextButton\nclick Canvas/CodexPanel/NextButton\nshow Canvas");
        Assert.Contains("Page2", shown);
        Assert.Contains("EngageButton", shown);
        shown = StartHarness.Run("click Canvas/CodexPanel/PrevButton\nshow Canvas");
        Assert.Contains("Page1", shown);
        Assert.DoesNotContain("EngageButton", shown);

        // Engaging marks "Codex" complete in the mission stats and brings the story modal back.
        shown = StartHarness.Run("click Canvas/CodexPanel/NextButton\nclick Canvas/CodexPanel/EngageButton\nframes 60\nshow PerspectiveCanvas");
        Assert.Contains("ModalStoryPanel", shown);
        Assert.True(MissionCompletionStats.IsMissionComplete("Codex"));
        // A new start loads ach_stat.dat with the Codex achievement in it.
        StartHarness.Start("frames 60");
        Assert.True(Achievements.instance.GetAchievementRecord(Achievements.Achievement.ACH_17).achieved);

        // The Epilogue card opens its pages the same way; its engage records ACH_19.
        shown = StartHarness.Run("click " + Buttons + "MissionsButton\nshow PerspectiveCanvas/ModalStoryPanel/Spinner/Panel18");
        Assert.DoesNotContain("LockCover", shown);
        shown = StartHarness.Run("click PerspectiveCanvas/ModalStoryPanel/Spinner/Panel18/Epilogue/LaunchButton\nframes 5\n" +
            "click Canvas/EpiloguePanel/NextButton\nclick Canvas/EpiloguePanel/NextButton\nshow Canvas");
        Assert.Contains("Page2", shown);
        Assert.Contains("EngageButton", shown);
        // Engage on the Epilogue's Page2 marks "Epilogue" complete. The next start proves ACH_19
        // reached ach_stat.dat.
        StartHarness.Run("click Canvas/EpiloguePanel/EngageButton\nframes 60");
        Assert.True(MissionCompletionStats.IsMissionComplete("Epilogue"));
        StartHarness.Start("frames 60");
        Assert.True(Achievements.instance.GetAchievementRecord(Achievements.Achievement.ACH_19).achieved);
    }

    [Fact]
    public void AchievementsPanelShowsTheSavedStatsAndZerosWithoutAFile()
    {
        File.Delete(FileManager.GetBaseDataDir() + "ach_stat.dat");
        string shown = StartHarness.Start("frames 60\nclick " + Buttons + "AchievementsButton\nshow Canvas/AchievementsPanel");
        // Without a file, every stat row reads 0 and the progress reads 0%.
        Assert.Equal("statVal  \"0\"", NextLineAfter(shown, "statName  \"Red ships destroyed\""));
        Assert.Equal("progressText  \"0%\"", NextLineAfter(shown, "progressContainer"));

        // Values are set on the live instance and saved. The next Start must read them back from
        // ach_stat.dat.
        Achievements.instance.SetStat("STAT_REDSHIPSDESTROYED", 7);
        Achievements.instance.SetStat("STAT_STORYMISSIONSCOMPLETED", 2);
        Achievements.instance.UnlockAchievement(Achievements.Achievement.ACH_16, true);
        SaveGameManager.SaveAchievementsAndStats();
        shown = StartHarness.Start("frames 60\nclick " + Buttons + "AchievementsButton\nshow Canvas/AchievementsPanel");
        Assert.Equal("statVal  \"7\"", NextLineAfter(shown, "statName  \"Red ships destroyed\""));
        // Blue ships lost was never set, so its row still shows 0 next to the saved 7.
        Assert.Equal("statVal  \"0\"", NextLineAfter(shown, "statName  \"Blue ships lost\""));
        Assert.Equal("progressText  \"11%\"", NextLineAfter(shown, "progressContainer"));
        Assert.Contains("achievementName  \"Epilogue\"", shown);
        // An earned achievement shows its colour icon, one not yet earned its greyscale one.
        AchievementRow[] rows = Commands.Find("Canvas/AchievementsPanel").GetComponentsInChildren<AchievementRow>();
        // The row named Story 15 was unlocked through ACH_16 and shows that sprite. Story 16 was
        // never unlocked and shows ACH_18_BW.
        Assert.Equal("ACH_16", Array.Find(rows, r => r.achievementName.text == "Story 15").image.sprite.name);
        Assert.Equal("ACH_18_BW", Array.Find(rows, r => r.achievementName.text == "Story 16").image.sprite.name);
    }

    [Fact]
    public void CreditsOpenFromResourcesAndCloseAndTheHowToOpens()
    {
        string shown = StartHarness.Start("frames 60\nclick " + Buttons + "CreditsButton\nframes 5\nshow PerspectiveOverlayCanvas\nshow AudioController");
        Assert.Contains("CreditsPanel(Clone)", shown);
        Assert.Contains("Credits0  \"Credits\"", shown);
        // The credits panel comes from resources, and an audio object named Credits plays.
        Assert.Contains("AudioObject Credits", shown);

        // The carousel of name cards turns a card (90 degrees) right and back left, on its own every
        // 5 s (300 frames), and no more once auto-advance is off.
        Transform spinner = Commands.Find(Credits + "/Carousel/Spinner").transform;
        // Angles are compared to the nearest degree (precision 0). The carousel starts at 90.
        Assert.Equal(90f, spinner.eulerAngles.y, 0);
        StartHarness.Run("click " + Credits + "/RightButton\nframes 60");
        Assert.Equal(180f, spinner.eulerAngles.y, 0);
        StartHarness.Run("click " + Credits + "/LeftButton\nframes 60");
        Assert.Equal(90f, spinner.eulerAngles.y, 0);
        StartHarness.Run("frames 300");
        Assert.Equal(180f, spinner.eulerAngles.y, 0);
        // With AutoToggle off, another 300 frames leave the carousel at 180.
        StartHarness.Run("set " + Credits + "/AutoToggle false\nframes 300");
        Assert.Equal(180f, spinner.eulerAngles.y, 0);

        // The Auto text hides the carousel; Close goes back to the menu.
        shown = StartHarness.Run("click " + Credits + "/AutoButtonText\nshow " + Credits);
        // Clicking the Auto text changes its label to Show Carousel and removes Spinner from the
        // shown tree.
        Assert.Contains("AutoButtonText  \"Show Carousel\"", shown);
        Assert.DoesNotContain("Spinner", shown);
        shown = StartHarness.Run("click " + Credits + "/CloseButton\nshow");
        Assert.DoesNotContain("CreditsPanel(Clone)", shown);
        // The menu is back once VersionText shows again.
        Assert.Contains("VersionText  \"1.0\"", shown);

        shown = StartHarness.Run("click " + Buttons + "HowToButton\nshow Canvas");
        Assert.Contains("HowToPanel", shown);
        // HowTo replaces MainMenuPanel on the Canvas, and Back restores it.
        Assert.DoesNotContain("MainMenuPanel", shown);
        shown = StartHarness.Run("click Canvas/HowToPanel/BackButton\nshow Canvas");
        Assert.DoesNotContain("HowToPanel", shown);
        Assert.Contains("MainMenuPanel", shown);
    }
}
