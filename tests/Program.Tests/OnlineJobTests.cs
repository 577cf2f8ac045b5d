using System;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The online jobs through the start, each against a fresh server stand-in of its own.
public class OnlineJobTests : ServerJobTest
{
    // An exchange map: a story mission without its fixed GUID tag, so the game takes the file's MD5
    // as its guid, as the server does.
    static byte[] ExchangeMap(string story)
    {
        byte[] raw = SaveGameManager.ReadDataEmbedded(story);
        byte[] key = Encoding.ASCII.GetBytes("\u0008\u0000\u0004GUID");
        for (int i = 0; i + key.Length <= raw.Length; i++)
        {
            if (raw.AsSpan(i, key.Length).SequenceEqual(key))
            {
                raw[i + 3] = (byte)'X';
                break;
            }
        }
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pf1");
        SaveGameManager.WriteData(raw, file);
        byte[] map = File.ReadAllBytes(file);
        File.Delete(file);
        return map;
    }

    const string Grid = "Canvas/GridMissionHeapPanel/";
    const string Box = Grid + "boxContainer/GridMissionHeapBox(Clone)";
    const string Detail = Grid + "gridMissionHeapDetailPanel";
    // The filters both views share; a carousel slot of the Exchange.
    const string Filters = "PerspectiveOverlayCanvas/ExchangeFilters/";
    const string Slot = "PerspectiveCanvas/MissionHeapPanel/carousel/CarouselExchangePanel(Clone)";
    // The Exchange opens in the view last used; from the carousel its Grid button switches (in the grid the click finds nothing).
    const string OpenGrid = "click Canvas/MainMenuPanel/MenuButtons/ExchangeButton\nclick PerspectiveCanvas/MissionHeapPanel/GridButton\n";

    [Fact]
    public void ExchangeBrowseFilterSortFavouriteHideReportDownloadAndPlay()
    {
        server.AddMap("Ann", "Big One", 300, 300, "Large #hard", "7", ExchangeMap("2Story"), null);
        server.AddMap("Bob", "Red Shift", 120, 80, "Small #easy", "8", ExchangeMap("1Story"), null);
        // A filter applied in the carousel holds in the grid (one set of filters); Clear there is kept when the Exchange reopens.
        string shown = StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/ExchangeButton\nset " + Filters + "textInput author:bob\n" +
            "click " + Filters + "ApplyButton\nclick PerspectiveCanvas/MissionHeapPanel/GridButton\nframes 10\nshow " + Grid + "boxContainer");
        Assert.DoesNotContain("Big One", shown);
        Assert.Contains("\"Red Shift\"", shown);
        shown = StartHarness.Run("click " + Filters + "ClearButton\nclick " + Grid + "BackButton\nclick Canvas/MainMenuPanel/MenuButtons/ExchangeButton\nframes 10\nshow " + Grid + "boxContainer");
        // Newest first, then by size.
        Assert.True(shown.IndexOf("\"Red Shift\"") >= 0 && shown.IndexOf("\"Red Shift\"") < shown.IndexOf("\"Big One\""), shown);
        shown = StartHarness.Run("set " + Grid + "missionHeapSort/sizeToggle true\nframes 2\nshow " + Grid + "boxContainer");
        Assert.True(shown.IndexOf("\"Big One\"") < shown.IndexOf("\"Red Shift\""), shown);

        // Favourite, then only favourites.
        StartHarness.Run("click " + Box + "/favToggle");
        shown = StartHarness.Run("set " + Filters + "favoritesToggle true\nclick " + Filters + "ApplyButton\nframes 2\nshow " + Grid + "boxContainer");
        Assert.Contains("\"Big One\"", shown);
        Assert.DoesNotContain("Red Shift", shown);
        StartHarness.Run("set " + Filters + "favoritesToggle false\nclick " + Filters + "ApplyButton\nframes 2");

        // Report the first box's map; the server keeps the reason.
        StartHarness.Run("click " + Box + "/DetailsButton\nclick " + Detail + "/reportButton\nset " + Grid + "gridMissionHeapReportPanel/reportReason \" Broken map \"\nclick " + Grid + "gridMissionHeapReportPanel/ReportButton\nframes 3");
        Assert.Contains("reason=\"Broken map\"", File.ReadAllText(Path.Combine(folder, "reports.xml")));

        // Hide it: it leaves the grid.
        shown = StartHarness.Run("click " + Grid + "gridMissionHeapReportPanel/CloseButton\nclick " + Box + "/DetailsButton\nset " + Detail + "/hiddenToggle true\nframes 2\nshow " + Grid + "boxContainer");
        Assert.DoesNotContain("Big One", shown);
        Assert.Contains("\"Red Shift\"", shown);

        // Download the other and play it: the game loads it as an Exchange mission.
        shown = StartHarness.Run("click " + Box + "/DetailsButton\nclick " + Detail + "/downloadButton\nframes 5\nshow " + Detail);
        Assert.Contains("playButton", shown);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "missionheap", "maps", "0", "2.pf1")));
        StartHarness.Run("click " + Detail + "/playButton\nframes 60");
        Assert.NotNull(GameSpace.instance);
        Assert.Equal(GameSpace.CATEGORY.HEAP, GameSpace.launchCategory);
        Assert.Equal("2", GameSpace.instance.GetGUIDForSave());

        // A save of it is listed on its detail panel, and loads.
        const string Menu = "UICanvas/GameControls/menuPanel/SaveLoadPanel";
        StartHarness.Run("click UICanvas/GameControls/MenuButton\nset " + Menu + "/saveGameInputField mysave\nclick " + Menu + "/SaveButton\nclick " + Menu + "/LeaveButton\nframes 60");
        shown = StartHarness.Run("click " + Box + "/DetailsButton\nclick " + Detail + "/loadSavedMissionButton\nframes 5\nshow " + Detail + "/loadGamePanel");
        Assert.Contains("\"mysave\"", shown);
        GameSpace played = GameSpace.instance;
        StartHarness.Run("click " + Detail + "/loadGamePanel/filePanel/SaveGameEntry(Clone)\nclick " + Detail + "/loadGamePanel/filePanel/SaveGameEntry(Clone)\nframes 60");   // a double click
        Assert.NotSame(played, GameSpace.instance);
        Assert.Equal("2", GameSpace.instance.GetGUIDForSave());

        // The carousel view shows the map in a slot of its own, whose details play it.
        shown = StartHarness.Run("click UICanvas/GameControls/MenuButton\nclick " + Menu + "/LeaveButton\nframes 60\n" +
            "click " + Grid + "CarouselButton\nframes 10\nclick " + Slot + "/detailsButtonBackground\nframes 2\nshow " + Slot);
        Assert.Contains("titleText  \"Red Shift\"", shown);
        Assert.Contains("playButton", shown.Substring(shown.IndexOf("detailsPanel")));
        played = GameSpace.instance;
        StartHarness.Run("click " + Slot + "/detailsPanel/playButton\nframes 60");
        Assert.NotSame(played, GameSpace.instance);
        Assert.Equal("2", GameSpace.instance.GetGUIDForSave());
    }

    [Fact]
    public void ScoreTableSubmitsACompletedExchangeMissionAndListsIt()
    {
        server.AddMap("Ann", "Red Shift", 120, 80, "Small", "7", ExchangeMap("1Story"), null);
        // A time set on it long ago, in the all-time table but not the recent one.
        string guid = System.Xml.Linq.XElement.Load(Path.Combine(folder, "maps.xml")).Element("map").Attribute("guid").Value;
        File.WriteAllText(Path.Combine(folder, "scores.xml"), "<scores><score ts=\"0\" guid=\"" + guid + "\" user=\"Old\" group=\"\" time=\"500\" plays=\"1\" /></scores>");
        StartHarness.Start("frames 60\n" + OpenGrid + "frames 10\nclick " + Box + "/DetailsButton\nclick " + Detail + "/downloadButton\nframes 5\nclick " + Detail + "/playButton\nframes 60\ncall GameSpace MissionComplete true\nframes 5");
        const string Scores = "UICanvas/GameControls/missionCompletePanel/scoresGameObject";
        StartHarness.Run("set " + Scores + "/submitScoreGO/submitNameInputField Zed\nclick " + Scores + "/submitScoreGO/SubmitButton");
        string shown = RunUntil("frames 1\nshow " + Scores + "/scoreRowsContainer", "\"Zed\"");
        Assert.Contains("rankText  \"1\"", shown);
        Assert.Contains("nameText  \"Zed\"", shown);

        // Back on the Exchange the map's times list it (no submit there).
        shown = StartHarness.Run("click UICanvas/GameControls/missionCompletePanel/exitMissionButton\nframes 60\nclick " + Box + "/TimesButton\nframes 3\nshow " + Grid + "gridMissionHeapTimesPanel/scoreTable");
        Assert.Contains("nameText  \"Zed\"", shown);
        Assert.DoesNotContain("submitNameInputField", shown);

        // In the carousel the player rates it in its slot: the server counts the rating, and the list shows it.
        shown = StartHarness.Run("click " + Grid + "gridMissionHeapTimesPanel/CloseButton\nclick " + Grid + "CarouselButton\nframes 10\n" +
            "click " + Slot + "/detailsButtonBackground\nclick " + Slot + "/detailsPanel/ratingWidget/RateButton8\nshow " + Slot + "/detailsPanel/ratingWidget");
        Assert.Contains("ratingText  \"8\"", shown);
        shown = StartHarness.Run("frames 130\nshow " + Slot + "/mainPanel");
        Assert.Contains("ratingText  \"8\"", shown);
        Assert.Contains("ratingNumText  \"1\"", shown);

        // The slot's times: everyone's when the name filter is cleared, and the recent ones without the old time.
        const string Times = Slot + "/timesPanel/scoreTable";
        shown = StartHarness.Run("click " + Slot + "/detailsPanel/CloseButton\nclick " + Slot + "/mainPanel/TimesButton\nframes 3\n" +
            "set " + Times + "/filterNameInputField \"\"\nframes 2\nshow " + Times + "/scoreRowsContainer");
        Assert.Contains("nameText  \"Old\"", shown);
        shown = StartHarness.Run("click " + Times + "/timeButtonRecent\nframes 2\nshow " + Times + "/scoreRowsContainer");
        Assert.Contains("nameText  \"Zed\"", shown);
        Assert.DoesNotContain("Old", shown);
        shown = StartHarness.Run("click " + Times + "/timeButtonAll\nframes 2\nshow " + Times + "/scoreRowsContainer");
        Assert.Contains("nameText  \"Old\"", shown);
    }

    // A 32 x 32 logo as base64 PNG.
    static string Logo()
    {
        Texture2D tex = new Texture2D(32, 32);
        return Convert.ToBase64String(tex.EncodeToPNG());
    }

    [Fact]
    public void CorporateNameRefusesAKeyAndEditsAndViewsWhatTheServerHolds()
    {
        // A key entered on an earlier install, and its record on the server.
        File.WriteAllText(Path.Combine(folder, "cn.xml"), "<cns><cn key=\"ABCD-1234\" gamekey=\"\" logo=\"" + Logo() + "\" name=\"Acme Corp\" ceo=\"Ann\" ts=\"0\" /></cns>");
        FileManager.SaveCNKey("ABCD-1234");
        const string Panel = "Canvas/CorporateNamePanel";
        StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/CorporateNameButton");
        string shown = RunUntil("frames 1\nshow " + Panel + "/rowContainer", "\"Acme Corp\"");
        Assert.Contains("ceoText  \"Ann\"", shown);

        shown = StartHarness.Run("set " + Panel + "/keyInputField AAAA-BBBB-CCCC\nclick " + Panel + "/EnterButton\nshow " + Panel + "/NotifyPanel");
        Assert.Contains("Invalid Key", shown);
        Assert.Contains("no active object", StartHarness.Run("click " + Panel + "/NotifyPanel/OkButton\nshow " + Panel + "/NotifyPanel"));

        // The paint swatch opens the picker; the colour picked is the paint colour.
        StartHarness.Run("click " + Panel + "/rowContainer/CNRow(Clone)/editButton\nclick " + Panel + "/CNEditor/paintColorImage\nset " + Panel + "/CNEditor/colorPicker #00FF00");
        Assert.Equal(Color.green, Commands.Find(Panel + "/CNEditor/paintColorImage").GetComponent<UnityEngine.UI.Image>().color);
        StartHarness.Run("set " + Panel + "/CNEditor/corpName \"Zeta Works\"\nclick " + Panel + "/CNEditor/UploadButton");
        shown = RunUntil("frames 1\nshow " + Panel + "/rowContainer", "\"Zeta Works\"");
        Assert.Contains("\"Zeta Works\"", shown);
        Assert.Contains("name=\"Zeta Works\"", File.ReadAllText(Path.Combine(folder, "cn.xml")));

        StartHarness.Run("click " + Panel + "/CNViewerPanel/RefreshButton");
        shown = RunUntil("frames 1\nshow " + Panel + "/CNViewerPanel", "\"Zeta Works\"");
        Assert.Contains("ceoText  \"Ann\"", shown);
        Assert.Contains("CorporateNameButton", StartHarness.Run("click " + Panel + "/BackButton\nshow Canvas/MainMenuPanel/MenuButtons"));
        File.Delete(Path.Combine(Application.persistentDataPath, "cnkeys.txt"));
    }

    [Fact]
    public void MainMenuAdShowsACorporationFromTheServer()
    {
        File.WriteAllText(Path.Combine(folder, "cn.xml"), "<cns><cn key=\"K1\" gamekey=\"\" logo=\"" + Logo() + "\" name=\"Acme Corp\" ceo=\"Ann\" ts=\"0\" /></cns>");
        StartHarness.Start("frames 1");
        string shown = RunUntil("frames 1\nshow Canvas/MainMenuPanel/AdPanel", "\"Acme Corp\"");
        Assert.Contains("corpText  \"Acme Corp\"", shown);
    }

    [Fact]
    public void ExchangeTitleFilterSearchesTheTextAfterThePrefix()
    {
        server.AddMap("Ann", "Big One", 300, 300, "Large", "7", ExchangeMap("2Story"), null);
        server.AddMap("Bob", "Red Shift", 120, 80, "Small", "8", ExchangeMap("1Story"), null);
        string shown = StartHarness.Start("frames 60\n" + OpenGrid + "set " + Filters + "textInput title:red\nclick " + Filters + "ApplyButton\nframes 10\nshow " + Grid + "boxContainer");
        Assert.Contains("\"Red Shift\"", shown);
        Assert.DoesNotContain("Big One", shown);
    }

    [Fact]
    public void CorporateNameViewerClearsTheCeoOfRowsLeftEmpty()
    {
        const string Viewer = "Canvas/CorporateNamePanel/CNViewerPanel";
        File.WriteAllText(Path.Combine(folder, "cn.xml"), "<cns><cn key=\"K1\" gamekey=\"\" logo=\"" + Logo() + "\" name=\"Acme Corp\" ceo=\"Ann\" ts=\"0\" />" +
            "<cn key=\"K2\" gamekey=\"\" logo=\"" + Logo() + "\" name=\"Zeta Works\" ceo=\"Bob\" ts=\"0\" /></cns>");
        StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/CorporateNameButton\nclick " + Viewer + "/RefreshButton");
        Assert.Contains("\"Zeta Works\"", RunUntil("frames 1\nshow " + Viewer, "\"Zeta Works\""));
        // A refresh with fewer corporations blanks the rows left over, their CEO too.
        File.WriteAllText(Path.Combine(folder, "cn.xml"), "<cns><cn key=\"K3\" gamekey=\"\" logo=\"" + Logo() + "\" name=\"Omega Ltd\" ceo=\"Cy\" ts=\"0\" /></cns>");
        StartHarness.Run("click " + Viewer + "/RefreshButton");
        string shown = RunUntil("frames 1\nshow " + Viewer, "\"Omega Ltd\"");
        Assert.Contains("ceoText  \"Cy\"", shown);
        Assert.DoesNotContain("\"Ann\"", shown);
        Assert.DoesNotContain("\"Bob\"", shown);
    }
}
