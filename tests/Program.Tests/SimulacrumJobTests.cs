using System;
using System.IO;
using System.Threading;
using Xunit;

// Issue 14 item 4 (J9): the Simulacrum history, rename, upload, the online list and the carousel browser, against a fresh server stand-in.
public class SimulacrumJobTests : ServerJobTest
{
    const string Maker = "Canvas/MissionMakerPanel";
    const string History = Maker + "/HistoryPanel";
    const string Card = Maker + "/SimulacrumPanel/carousel/CarouselSimulacrumPanel(Clone)";

    // A generated mission is played (it runs without errors up to the demo gate) and completed through the game's own
    // MissionComplete; the history lists it, renames it and uploads it, and the online list shows it from the server.
    // The demo gate stops the frame count, so the completion time is 0 and the history keeps its upload button hidden:
    // the upload is driven through the panel's own handler.
    [Fact]
    public void SimulacrumHistoryRenamesUploadsAndTheOnlineListShowsIt()
    {
        StringWriter errors = new StringWriter();
        TextWriter stderr = Console.Error;
        Console.SetError(errors);
        try
        {
            // Layout 2 with a spawner of each kind and built enemy mines.
            StartHarness.Start("frames 60\ncall MainMenu ShowMissionMaker true\ncall " + Maker + " StandardLayoutClicked 2\ncall " + Maker + " RandAllSeedsClicked\n" +
                "set " + Maker + "/stunnerSpawners/slider 1\nset " + Maker + "/doppelSpawners/slider 1\nset " + Maker + "/shipSpawners/slider 1\n" +
                "set " + Maker + "/enemyEnergySources/slider 2\nset " + Maker + "/enemyMinesBuilt false\nset " + Maker + "/enemyMinesBuilt true\n" +
                "call " + Maker + " LaunchClicked\nframes 60");
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Equal("", errors.ToString());
        StartHarness.Run("call GameSpace MissionComplete true\nframes 3\ncall UICanvas/GameControls/missionCompletePanel ExitMission\nframes 60");

        string shown = StartHarness.Run("call MainMenu ShowMissionMaker true\nset " + Maker + "/HistoryTab true\nframes 2\n" +
            "call " + History + "/historyTableContent/SimulacrumHistoryRow(Clone) OnClick\nframes 2\nshow " + History);
        Assert.Contains("nameText  \"Simulacrum Mission\"", shown);
        Assert.Contains("timeText  \"-\"", shown);
        Assert.DoesNotContain("uploadGO", shown);

        shown = StartHarness.Run("set " + History + "/changeNameInput \"Blue Lagoon\"\ncall " + History + " OnChangeNameClicked\n" +
            "set " + Maker + "/EditorTab true\nset " + Maker + "/HistoryTab true\nframes 2\nshow " + History + "/historyTableContent");
        Assert.Contains("nameText  \"Blue Lagoon\"", shown);

        StartHarness.Run("call " + History + "/historyTableContent/SimulacrumHistoryRow(Clone) OnClick\ncall " + History + " OnUploadButtonClicked\n" +
            "set " + History + "/uploadMapManager/userNameInput Zed\ncall " + History + "/uploadMapManager OnUploadClicked");
        shown = RunUntil("frames 1\nshow " + History + "/historyTableContent", "\"Uploaded\"");
        Assert.Contains("notesText  \"Uploaded\"", shown);
        string stored = File.ReadAllText(Path.Combine(folder, "simulacrum.xml"));
        Assert.Contains("name=\"Blue Lagoon\" user=\"Zed\"", stored);
        Assert.Contains("code=\"" + GameSettings.missionMakerData + "\"", stored);

        StartHarness.Run("set " + Maker + "/OnlineTab true");
        shown = RunUntil("frames 1\nshow " + Maker + "/OnlinePanel/tableContent", "\"Blue Lagoon\"");
        Assert.Contains("nameText  \"Blue Lagoon\"", shown);
        Assert.Contains("authorText  \"Zed\"", shown);

        // The carousel browser (issue 19 item 1): its tab lists the mission from the server; with the maker changed, the
        // card's detail panel plays it, and the game runs the mission's own code under its name.
        string code = GameSettings.missionMakerData;
        StartHarness.Run("set " + Maker + "/mapCutoff/slider 10\nset " + Maker + "/SimulacrumTab true");
        Assert.NotEqual(code, GameSettings.missionMakerData);
        shown = RunUntil("frames 1\nshow " + Card, "\"Blue Lagoon\"");
        Assert.Contains("titleText  \"Blue Lagoon\"", shown);
        Assert.Contains("authorText  \"Zed\"", shown);
        shown = StartHarness.Run("call " + Card + "/mainPanel OnDetailsClicked\ncall " + Card + "/detailsPanel OnPlayClicked\nframes 60\nshow GameSpace");
        Assert.Contains("titleText  \"Blue Lagoon\"", shown);
        Assert.Equal(code, GameSettings.missionMakerData);
    }
}
