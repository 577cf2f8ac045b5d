using System.IO;
using UnityEngine;
using Xunit;

// The ship editor run from the start as a player runs it.
public class ShipEditorJobTests
{
    const string Browser = "Canvas/ShipEditorPanel";
    const string Loadout = Browser + "/EditLoadoutPanel";
    const string Hull = Loadout + "/hullEditPanel";
    const string Graphics = Loadout + "/customGraphicsPanel";

    // A ship is created in the browser; hull is painted with the mouse on the grid (a piece that does not
    // reach the command module is refused on apply, then erased); two lasers are placed; the applied
    // ship's .dat holds them and its base64 code goes to the clipboard; its hull template is exported and
    // loaded back as its custom texture, and applied. The list sorts by name and by time and deletes a ship;
    // a fresh start reopens the ship with its modules and texture, and the mission editor's browser adds it
    // to the mission's build inventory.
    [Fact]
    public void ShipIsDesignedSavedListedAndAddedToAMission()
    {
        string ships = FileManager.GetShipsDir();
        foreach (string name in new string[] { "Zed", "Zulu" })
            File.Delete(ships + name + ".dat");
        StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/ShipEditorButton\nframes 5\nclick " + Browser + "/CustomButton\nframes 3\n" +
            "set " + Browser + "/createShipText Zed\nclick " + Browser + "/customControlPanel/CreateButton\nframes 3\n" +
            "click " + Hull + "/editHullButton\nclick " + Hull + "/hullFullButton\n" +
            "mouse 293 268\nkey Mouse0\nmouse 307 268\nkey Mouse0\nmouse 377 268\nkey Mouse0");
        string shown = StartHarness.Run("click " + Loadout + "/applyButton\nshow " + Loadout + "/statusText");
        Assert.Contains("ALL HULL MUST CONNECT TO THE COMMAND MODULE", shown);

        shown = StartHarness.Run("key Mouse1\nclick " + Hull + "/editSubpanel/DoneButton\n" +
            "click " + Loadout + "/laserInventoryButton\nmouse 293 268\nclick " + Loadout + "/modulePanel\n" +
            "mouse 307 268\nclick " + Loadout + "/modulePanel\nclick " + Loadout + "/applyButton\n" +
            "click " + Loadout + "/exportPRPLButton\nshow " + Loadout);
        Assert.Contains("appliedText", shown);
        BuildShipData saved = new BuildShipData();
        Assert.True(saved.LoadShip(ships + "Zed.dat"));
        Assert.Equal(2, saved.modulePlans.FindAll(m => m.moduleType == ShipPlan.ModuleType.PARTICLEBEAM).Count);
        Assert.Equal(5, saved.hullPlan.GetLength(0));
        BuildShipData copied = new BuildShipData();
        Assert.True(copied.LoadShipBase64(GUIUtility.systemCopyBuffer));
        Assert.Equal(2, copied.modulePlans.Count);
        // The custom graphics panel exports the hull's template and loads it back as the ship's texture.
        File.Delete(FileManager.GetBaseDataDir() + "ShipTemplate.png");
        StartHarness.Run("click " + Loadout + "/customGraphicsButton\nclick " + Graphics + "/ExportButton\n" +
            "click " + Graphics + "/customTexturePanel/LoadButton\npick ShipTemplate.png\nclick " + Graphics + "/CloseButton\nclick " + Loadout + "/applyButton");
        Assert.True(File.Exists(FileManager.GetBaseDataDir() + "ShipTemplate.png"));

        StartHarness.Run("set " + Browser + "/createShipText Zulu\nclick " + Browser + "/customControlPanel/CreateButton");
        shown = StartHarness.Run("click " + Browser + "/customControlPanel/NameSortButton\nshow " + Browser + "/shipFilePanel");
        Assert.True(shown.IndexOf("\"Zed\"") < shown.IndexOf("\"Zulu\""));
        shown = StartHarness.Run("click " + Browser + "/customControlPanel/TimeSortButton\nshow " + Browser + "/shipFilePanel");
        Assert.True(shown.IndexOf("\"Zulu\"") < shown.IndexOf("\"Zed\""));
        shown = StartHarness.Run("set " + Browser + "/filterLaser true\nshow " + Browser + "/shipFilePanel\nset " + Browser + "/filterLaser false");
        Assert.DoesNotContain("\"Zulu\"", shown);   // the laser filter lists only the ship with lasers
        StartHarness.Run("click " + Browser + "/shipFilePanel/ShipEntry(Clone)/deleteButton\nclick " + Browser + "/ShipBrowserModalPanel/yesButton\nframes 2");
        Assert.False(File.Exists(ships + "Zulu.dat"));

        shown = StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/ShipEditorButton\nframes 5\nclick " + Browser + "/CustomButton\nframes 3\n" +
            "click " + Browser + "/shipFilePanel/ShipEntry(Clone)\nclick " + Loadout + "/customGraphicsButton\nshow " + Loadout);
        Assert.Contains("modulesCostText  \"Modules = 20\"", shown);
        Assert.Contains("hullSizeText  \"5 X 3\"", shown);
        Assert.Contains("customTextureImage", shown);   // the saved ship kept its texture

        const string Ships = "UICanvas/ShipBrowserPanel";
        shown = StartHarness.Run("click " + Graphics + "/CloseButton\nclick " + Browser + "/CloseButton\nclick Canvas/MainMenuPanel/MenuButtons/MissionEditorButton\n" +
            "set Canvas/EditorMenuPanel/CreateMapPanel/nameInput Ships\nset Canvas/EditorMenuPanel/CreateMapPanel/widthInput 64\n" +
            "set Canvas/EditorMenuPanel/CreateMapPanel/heightInput 48\nclick Canvas/EditorMenuPanel/CreateMapPanel/CreateButton\nframes 30\n" +
            "show UICanvas/BuildPanel\nclick UICanvas/EditorPanel/ShipsButton\nframes 3\nclick " + Ships + "/CustomButton\nframes 3\n" +
            "click " + Ships + "/shipFilePanel/ShipEntry(Clone)\nclick " + Ships + "/StockButton\nframes 3\n" +
            "click " + Ships + "/CustomButton\nframes 3\nclick " + Ships + "/CloseButton\nshow UICanvas/BuildPanel");
        int before = shown.IndexOf("hqShipBuildButton");
        Assert.DoesNotContain("\"Zed\"", shown.Substring(0, before));
        Assert.Single(shown.Substring(before).Split("\"Zed\"")[1..]);   // one click, one button; a refresh adds none

        // Saved and reopened, the map's browser opens on its first build button and adds no ship.
        StartHarness.Run(MakingJobTests.Save + "\nclick UICanvas/GameControls/menuPanel/EditModePanel/LeaveButton\nframes 60");
        shown = StartHarness.Run("click " + MakingJobTests.Row("Ships") + "/EditButton\nframes 30\n" +
            "click UICanvas/EditorPanel/ShipsButton\nframes 5\nclick " + Ships + "/CloseButton\nshow UICanvas/BuildPanel");
        Assert.Single(shown.Split("\"LATHE\"")[1..]);
        Assert.Single(shown.Split("\"Zed\"")[1..]);

        // With the loadout editor on Zed, LATHE's delete removes LATHE and leaves the editor on Zed.
        const string Slots = "UICanvas/BuildPanel/buildSlotContainer/InventoryBuildSlot(Clone)";
        shown = StartHarness.Run("click UICanvas/EditorPanel/ShipsButton\nframes 3\nclick " + Slots + "#2/ShipBuildButton\n" +
            "click " + Slots + "/ShipBuildButton/deleteButton\nframes 2\nshow " + Ships + "/EditLoadoutPanel/nameInputField\nshow UICanvas/BuildPanel");
        Assert.Contains("nameInputField  \"Zed\"", shown);
        Assert.DoesNotContain("\"LATHE\"", shown);
    }
}
