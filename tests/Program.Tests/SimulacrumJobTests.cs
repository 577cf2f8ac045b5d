using System;
using System.IO;
using System.Threading;
using Xunit;

// The Simulacrum history, rename, upload, the online list and the carousel browser, against a fresh server stand-in.
public class SimulacrumJobTests : ServerJobTest
{
    const string Maker = "Canvas/MissionMakerPanel";
    const string History = Maker + "/HistoryPanel";
    const string Card = Maker + "/SimulacrumPanel/carousel/CarouselSimulacrumPanel(Clone)";
    const string Open = "click Canvas/MainMenuPanel/MenuButtons/SimulacrumButton\n";

    // A generated mission is played (it runs without errors up to the demo gate) and completed through the game's own
    // MissionComplete (play cannot win it); the history lists it, renames it and uploads it, and the online list shows it
    // from the server. The demo gate stops the frame count, so a win's 30 seconds stand in for it: the history offers the
    // upload only for a mission with a completion time.
    [Fact]
    public void SimulacrumHistoryRenamesUploadsAndTheOnlineListShowsIt()
    {
        // Layout 2 with a spawner of each kind and built enemy mines.
        Assert.Equal("", StartHarness.Errors(() => StartHarness.Start("frames 60\n" + Open + "click " + Maker + "/EditorPanel/Layout2Button\nclick " + Maker + "/EditorPanel/RandAllSeedsButton\n" +
            "set " + Maker + "/stunnerSpawners/slider 1\nset " + Maker + "/doppelSpawners/slider 1\nset " + Maker + "/shipSpawners/slider 1\n" +
            "set " + Maker + "/enemyEnergySources/slider 2\nset " + Maker + "/enemyMinesBuilt false\nset " + Maker + "/enemyMinesBuilt true\n" +
            "click " + Maker + "/EditorPanel/LaunchButton\nframes 60")));
        GameSpace.instance.updateCount = 900;
        StartHarness.Run("call GameSpace MissionComplete true\nframes 3\nclick UICanvas/GameControls/missionCompletePanel/exitMissionButton\nframes 60");

        // The mission's exit reopens the maker (the main menu stays hidden).
        string shown = StartHarness.Run("set " + Maker + "/HistoryTab true\nframes 2\n" +
            "click " + History + "/historyTableContent/SimulacrumHistoryRow(Clone)\nframes 2\nshow " + History);
        Assert.Contains("nameText  \"Simulacrum Mission\"", shown);
        Assert.Contains("timeText  \"0:30.0\"", shown);
        Assert.Contains("uploadGO", shown);

        shown = StartHarness.Run("set " + History + "/changeNameInput \"Blue Lagoon\"\nclick " + History + "/changeNameGO\n" +
            "set " + Maker + "/EditorTab true\nset " + Maker + "/HistoryTab true\nframes 2\nshow " + History + "/historyTableContent");
        Assert.Contains("nameText  \"Blue Lagoon\"", shown);

        StartHarness.Run("click " + History + "/historyTableContent/SimulacrumHistoryRow(Clone)\nclick " + History + "/uploadGO\n" +
            "set " + History + "/uploadMapManager/userNameInput Zed\nclick " + History + "/uploadMapManager/UploadButton");
        shown = RunUntil("frames 1\nshow " + History + "/historyTableContent", "\"Uploaded\"");
        Assert.Contains("notesText  \"Uploaded\"", shown);
        string stored = File.ReadAllText(Path.Combine(folder, "simulacrum.xml"));
        Assert.Contains("name=\"Blue Lagoon\" user=\"Zed\"", stored);
        Assert.Contains("code=\"" + GameSettings.missionMakerData + "\"", stored);

        StartHarness.Run("set " + Maker + "/OnlineTab true");
        shown = RunUntil("frames 1\nshow " + Maker + "/OnlinePanel/tableContent", "\"Blue Lagoon\"");
        Assert.Contains("nameText  \"Blue Lagoon\"", shown);
        Assert.Contains("authorText  \"Zed\"", shown);
        // The played mission is rated from its row; the server keeps the rating with the upload.
        StartHarness.Run("click " + Maker + "/OnlinePanel/tableContent/SimulacrumOnlineCacheRow(Clone)\nclick " + Maker + "/OnlinePanel/ratingWidget/RateButton7\nframes 3");

        // The carousel browser: its tab lists the mission from the server, with its rating; with the
        // maker changed, the card's detail panel (its Close hides it) plays it, and the game runs the mission's own code under its name.
        string code = GameSettings.missionMakerData;
        StartHarness.Run("set " + Maker + "/mapCutoff/slider 10\nset " + Maker + "/SimulacrumTab true");
        Assert.NotEqual(code, GameSettings.missionMakerData);
        shown = RunUntil("frames 1\nshow " + Card, "\"Blue Lagoon\"");
        Assert.Contains("titleText  \"Blue Lagoon\"", shown);
        Assert.Contains("authorText  \"Zed\"", shown);
        Assert.Contains("ratingText  \"7\"", shown);
        Assert.Contains("ratingNumText  \"1\"", shown);
        Assert.DoesNotContain("detailsPanel", StartHarness.Run("click " + Card + "/mainPanel/DetailsButton\nclick " + Card + "/detailsPanel/CloseButton\nshow " + Card));
        shown = StartHarness.Run("click " + Card + "/mainPanel/DetailsButton\nclick " + Card + "/detailsPanel/PlayButton\nframes 60\nshow GameSpace");
        Assert.Contains("titleText  \"Blue Lagoon\"", shown);
        Assert.Equal(code, GameSettings.missionMakerData);
    }

    // With no row selected the rename control is hidden (its click would rename no row).
    [Fact]
    public void SimulacrumHistoryHidesRenameWithoutASelectedRow()
    {
        string shown = StartHarness.Start("frames 60\n" + Open + "set " + Maker + "/HistoryTab true\nframes 2\nshow " + History);
        Assert.Contains("HistoryPanel", shown);
        Assert.DoesNotContain("changeNameGO", shown);
    }
}
