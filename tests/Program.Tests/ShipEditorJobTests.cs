using System.IO;
using UnityEngine;
using Xunit;

// Issue 13, J14: the ship editor run from the start as a player runs it.
public class ShipEditorJobTests
{
    const string Browser = "Canvas/ShipEditorPanel";
    const string Loadout = Browser + "/EditLoadoutPanel";
    const string Hull = Loadout + "/hullEditPanel";

    // A ship is created in the browser; hull is painted with the mouse on the grid (a piece that does not
    // reach the command module is refused on apply, then erased); two lasers are placed; the applied
    // ship's .dat holds them and its base64 code goes to the clipboard. The list sorts by name and by
    // time and deletes a ship; a fresh start reopens the ship with its modules (its hull template is exported
    // and loaded back as its custom texture), and the mission editor's browser adds it to the mission's
    // build inventory.
    [Fact]
    public void ShipIsDesignedSavedListedAndAddedToAMission()
    {
        string ships = FileManager.GetShipsDir();
        foreach (string name in new string[] { "Zed", "Zulu" })
            File.Delete(ships + name + ".dat");
        StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/ShipEditorButton\nframes 5\ncall " + Browser + " CustomClicked\nframes 3\n" +
            "set " + Browser + "/createShipText Zed\ncall " + Browser + " CreateShipButtonClicked\nframes 3\n" +
            "call " + Hull + " OnEditHullToggle true\ncall " + Hull + " OnHullButtonClicked FULL\n" +
            "mouse 293 268\nkey Mouse0\nmouse 307 268\nkey Mouse0\nmouse 377 268\nkey Mouse0");
        string shown = StartHarness.Run("call " + Loadout + " ApplyButtonClicked\nshow " + Loadout + "/statusText");
        Assert.Contains("ALL HULL MUST CONNECT TO THE COMMAND MODULE", shown);

        shown = StartHarness.Run("key Mouse1\ncall " + Hull + " OnEditHullToggle false\n" +
            "call " + Loadout + " BuildInventoryModuleButtonClicked PARTICLEBEAM\nmouse 293 268\nclick " + Loadout + "/modulePanel\n" +
            "mouse 307 268\nclick " + Loadout + "/modulePanel\ncall " + Loadout + " ApplyButtonClicked\n" +
            "call " + Loadout + " B64ButtonClicked\nshow " + Loadout);
        Assert.Contains("appliedText", shown);
        BuildShipData saved = new BuildShipData();
        Assert.True(saved.LoadShip(ships + "Zed.dat"));
        Assert.Equal(2, saved.modulePlans.FindAll(m => m.moduleType == ShipPlan.ModuleType.PARTICLEBEAM).Count);
        Assert.Equal(5, saved.hullPlan.GetLength(0));
        BuildShipData copied = new BuildShipData();
        Assert.True(copied.LoadShipBase64(GUIUtility.systemCopyBuffer));
        Assert.Equal(2, copied.modulePlans.Count);

        StartHarness.Run("set " + Browser + "/createShipText Zulu\ncall " + Browser + " CreateShipButtonClicked");
        shown = StartHarness.Run("call " + Browser + " NameSortClicked\nshow " + Browser + "/shipFilePanel");
        Assert.True(shown.IndexOf("\"Zed\"") < shown.IndexOf("\"Zulu\""));
        shown = StartHarness.Run("call " + Browser + " TimeSortClicked\nshow " + Browser + "/shipFilePanel");
        Assert.True(shown.IndexOf("\"Zulu\"") < shown.IndexOf("\"Zed\""));
        StartHarness.Run("click " + Browser + "/shipFilePanel/ShipEntry(Clone)/deleteButton\ncall " + Browser + "/ShipBrowserModalPanel OnYesCalled\nframes 2");
        Assert.False(File.Exists(ships + "Zulu.dat"));

        shown = StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/ShipEditorButton\nframes 5\ncall " + Browser + " CustomClicked\nframes 3\n" +
            "call " + Browser + "/shipFilePanel/ShipEntry(Clone) OnClick\nshow " + Loadout);
        Assert.Contains("modulesCostText  \"Modules = 20\"", shown);
        Assert.Contains("hullSizeText  \"5 X 3\"", shown);
        // The custom graphics panel exports the hull's template and loads it back as the ship's texture.
        File.Delete(FileManager.GetBaseDataDir() + "ShipTemplate.png");
        shown = StartHarness.Run("call " + Loadout + " CustomGraphicsButtonClicked\ncall " + Loadout + "/customGraphicsPanel ExportTemplateButtonClicked\n" +
            "call " + Loadout + "/customGraphicsPanel LoadCustomTextureClicked\npick ShipTemplate.png\nshow " + Loadout + "/customGraphicsPanel");
        Assert.True(File.Exists(FileManager.GetBaseDataDir() + "ShipTemplate.png"));
        Assert.Contains("customTextureImage", shown);

        shown = StartHarness.Run("call MainMenu ShowShipEditor false\nclick Canvas/MainMenuPanel/MenuButtons/MissionEditorButton\n" +
            "set Canvas/EditorMenuPanel/CreateMapPanel/nameInput Ships\nset Canvas/EditorMenuPanel/CreateMapPanel/widthInput 64\n" +
            "set Canvas/EditorMenuPanel/CreateMapPanel/heightInput 48\ncall Canvas/EditorMenuPanel/CreateMapPanel CreateMapButtonClicked\nframes 30\n" +
            "show UICanvas/BuildPanel\nclick UICanvas/EditorPanel/ShipsButton\nframes 3\ncall UICanvas/ShipBrowserPanel CustomClicked\nframes 3\n" +
            "call UICanvas/ShipBrowserPanel/shipFilePanel/ShipEntry(Clone) OnClick\ncall UICanvas/ShipBrowserPanel StockClicked\nframes 3\n" +
            "call UICanvas/ShipBrowserPanel CustomClicked\nframes 3\ncall UICanvas/ShipBrowserPanel OnCloseClicked\nshow UICanvas/BuildPanel");
        int before = shown.IndexOf("hqShipBuildButton");
        Assert.DoesNotContain("\"CUSTOM\"", shown.Substring(0, before));
        Assert.Single(shown.Substring(before).Split("\"CUSTOM\"")[1..]);   // one click, one button; a refresh adds none

        // Saved and reopened, the map's browser opens on its first build button and adds no ship.
        shown = StartHarness.Run(MakingJobTests.Save + "\ncall GameSpace LeaveGame\nframes 60\ncall Canvas/EditorMenuPanel EditEntryClicked Ships\nframes 30\n" +
            "click UICanvas/EditorPanel/ShipsButton\nframes 5\ncall UICanvas/ShipBrowserPanel OnCloseClicked\nshow UICanvas/BuildPanel");
        Assert.Single(shown.Split("\"LATHE\"")[1..]);
        Assert.Single(shown.Split("\"CUSTOM\"")[1..]);
    }
}
