using System.IO;
using UnityEngine;
using Xunit;

// The jobs of making, run from the start as a player runs them.
public class MakingJobTests
{
    const string Maker = "Canvas/MissionMakerPanel";

    // Randomise, change a slider, undo (also after each randomise-all), copy and paste the code (a foreign code is refused), launch:
    // the history records the mission and the game scene holds the map generated from its settings.
    [Fact]
    public void SimulacrumIsMadeCopiedAndLaunched()
    {
        string simuHist = Path.Combine(Application.persistentDataPath, "simu_hist.dat");
        File.Delete(simuHist);
        string click = "click " + Maker + "/EditorPanel/";
        StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/SimulacrumButton\n" + click + "RandAllSeedsButton\n" +
            click + "CopyToClipboardButton\nset " + Maker + "/mapCutoff/slider 60\n" + click + "RandLandSeedButton\n" +
            "click " + Maker + "/previousButton");
        Assert.Contains("inputField  \"60\"", StartHarness.Run("show " + Maker + "/mapCutoff"));
        string code = GameSettings.missionMakerData;
        // Previous after a randomise-all brings back every setting, not only the seed.
        foreach (string rand in new string[] { "RandLandAll", "RandPlayerAll", "RandEnemyAll", "RandEverything" })
        {
            StartHarness.Run(click + rand + "Button");
            Assert.NotEqual(code, GameSettings.missionMakerData);
            StartHarness.Run("click " + Maker + "/previousButton");
            Assert.Equal(code, GameSettings.missionMakerData);
        }

        GUIUtility.systemCopyBuffer = "not a mission code";
        StartHarness.Run(click + "PasteFromClipboardButton");
        Assert.Equal(code, GameSettings.missionMakerData);

        GUIUtility.systemCopyBuffer = code;
        StartHarness.Run("set " + Maker + "/mapCutoff/slider 30");
        StartHarness.Run(click + "PasteFromClipboardButton");
        Assert.Contains("inputField  \"60\"", StartHarness.Run("show " + Maker + "/mapCutoff"));

        string shown = StartHarness.Run(click + "LaunchButton\nframes 60\nshow GameSpace");
        Assert.Contains("titleText  \"Simulacrum Mission\"", shown);
        Assert.True(File.Exists(simuHist));
        Assert.NotNull(SimulacrumHistory.GetData(code));
        Assert.True(Land.instance.landTotal > 0 && Land.instance.landTotal < GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT);
    }

    const string Editor = "Canvas/EditorMenuPanel";
    const string Panes = "UICanvas/EditorPanel";
    // Saving the map: the game's menu button opens the menu on its edit-mode panel.
    internal const string Save = "click UICanvas/GameControls/MenuButton\nclick UICanvas/GameControls/menuPanel/EditModePanel/SaveButton";
    // Back to the main menu from the open menu's edit-mode panel.
    const string Leave = "click UICanvas/GameControls/menuPanel/EditModePanel/LeaveButton\nframes 60";

    // Opens the editor's map list and creates a 64x48 map; returns what the start printed.
    static string CreateMap(string name)
    {
        return StartHarness.Start("frames 60\nclick Canvas/MainMenuPanel/MenuButtons/MissionEditorButton\nset " + Editor + "/CreateMapPanel/nameInput " + name +
            "\nset " + Editor + "/CreateMapPanel/widthInput 64\nset " + Editor + "/CreateMapPanel/heightInput 48\n" +
            "click " + Editor + "/CreateMapPanel/CreateButton\nframes 30\nshow " + Editor);
    }

    // The map's row in the list (which shows every map of the test run), for its Edit and Delete buttons.
    internal static string Row(string map)
    {
        int n = 0;
        foreach (Transform row in Commands.Find(Editor + "/filePanel").transform)
        {
            n++;
            if (row.GetComponent<EditorListEntry>().text.text == map)
                return Editor + "/filePanel/EditorListEntry(Clone)#" + n;
        }
        return null;
    }

    static GravityWell EmitterAt(int cellX, int cellY)
    {
        foreach (GravityWell g in Object.FindObjectsOfType<GravityWell>())
            if ((int)(g.transform.position.x / GameSpace.GRID_SIZE) == cellX && (int)(g.transform.position.y / GameSpace.GRID_SIZE) == cellY)
                return g;
        return null;
    }

    // A map is created, GameControls.CreateEmitter puts an emitter at the cell (through
    // UnitManager.CreateUnit); selected, it shows the emitter's editor pane, whose setting is applied; the map
    // is saved through the menu button and reopened from the list (by its whole name, dot and all) with the
    // emitter and its setting; the same name again is refused; the list deletes the map.
    [Fact]
    public void EditorMapIsCreatedSavedReopenedAndDeleted()
    {
        const string Emitter = Panes + "/EmitterEditor";
        CreateMap("Beta.2");
        StartHarness.Run("call UICanvas/GameControls CreateEmitter 10 12\nframes 2\ncall Emitter set_selected true");
        Assert.NotNull(EmitterAt(10, 12));
        Assert.Contains("maxParticles  \"" + EmitterAt(10, 12).MAX_PARTICLE_COUNT + "\"", StartHarness.Run("show " + Emitter));
        StartHarness.Run("set " + Emitter + "/maxParticles 123\nclick " + Emitter + "/ApplyButton\n" + Save + "\n" + Leave);

        string shown = StartHarness.Run("set " + Editor + "/CreateMapPanel/nameInput Beta.2\nset " + Editor + "/CreateMapPanel/widthInput 64\n" +
            "set " + Editor + "/CreateMapPanel/heightInput 48\nclick " + Editor + "/CreateMapPanel/CreateButton\nshow " + Editor);
        Assert.Contains("errorText  \"Map already exists.\"", shown);
        Assert.Contains("text  \"Beta.2\"", shown);

        StartHarness.Run("click " + Row("Beta.2") + "/EditButton\nframes 30");
        Assert.True(GameSpace.editMode);
        Assert.NotNull(EmitterAt(10, 12));
        Assert.Contains("maxParticles  \"123\"", StartHarness.Run("call Emitter set_selected true\nshow " + Emitter));

        StartHarness.Run("click UICanvas/GameControls/MenuButton\n" + Leave);
        StartHarness.Run("click " + Row("Beta.2") + "/DeleteButton\nclick " + Editor + "/ConfirmDeletePanel/YesButton\nframes 2");
        Assert.False(Directory.Exists(FileManager.GetEditorBaseDir() + "Beta.2"));
    }

    // A script is created in the map's scripts folder and written (as the player's editor would),
    // compile all shows the compiler's messages (an error by its line), the script goes on a unit with an
    // input variable set, and when the saved map runs again its print reaches the print file and its
    // growstruc with the blue flag builds the painted blue wall.
    [Fact]
    public void ScriptIsCompiledAttachedAndPrints()
    {
        CreateMap("Gamma");
        int[] wall = PaintAt(900, 500, "CreateStrucs false 2 1 false");
        StartHarness.Run("set " + Panes + "/ScriptEditorPane/createScriptInputField Hello\nclick " + Panes + "/ScriptEditorPane/CreateButton");
        string scripts = FileManager.GetEditorBaseDir() + "Gamma/scripts/";
        Assert.StartsWith("# --Hello--", File.ReadAllText(scripts + "Hello.prpl"));
        File.WriteAllText(scripts + "Hello.prpl", "$greeting:\"hi\"\n$count:3\n:awake\n  <-greeting \" x\" concat <-count concat print\n  " + wall[0] + " " + wall[1] + " 1 growstruc pop\n");
        File.WriteAllText(scripts + "Bad.prpl", ":awake\n\"x\" print\n  1 2 nosuchword\n");

        string shown = StartHarness.Run("click " + Panes + "/ScriptEditorPane/CompileButton\nshow " + Panes + "/ScriptEditorPane");
        Assert.Contains("ERROR in Bad.prpl at line 3", shown);
        Assert.Contains("text  \"Hello\"", shown);

        const string Unit = Panes + "/CommonUnitEditor";
        StartHarness.Run("call UICanvas/GameControls CreateCommonUnit 20 20\nframes 2\ncall PRPLCORE set_selected true\n" +
            "set " + Unit + "/scriptsDropdown 1\nclick " + Unit + "/AddButton\n" +
            "click " + Unit + "/scriptsListPanel/ScriptListOnUnitItem(Clone)\nset " + Unit + "/varListPanel/VarListEntry(Clone)/varValue hello\n" +
            "click " + Unit + "/ApplyButton\n" + Save + "\n" + Leave);
        StartHarness.Run("click " + Row("Gamma") + "/EditButton\nframes 30");
        Assert.Contains("[20,20] Hello.prpl: hello x3", File.ReadAllText(FileManager.GetPrintFile()));
        Assert.Equal(1002, GameSpace.instance.blueStruc.GetStruc(wall[0], wall[1]));
    }

    // A cloned info pickup (the edit-mode C key, which the demo gate keeps from the keyboard) is an info
    // pickup with the original's conversation.
    [Fact]
    public void ClonedInfoPickupIsAnInfoPickupWithItsConversation()
    {
        CreateMap("Zeta");
        StartHarness.Run("call UICanvas/GameControls CreateInfoPickup 14 14\nframes 2");
        Object.FindObjectOfType<InfoPickup>().conversationAtPickup = "Intro";
        StartHarness.Run("call InfoPickup CloneUnit 18 14\nframes 2");
        InfoPickup[] pickups = Object.FindObjectsOfType<InfoPickup>();
        Assert.Equal(2, pickups.Length);
        Assert.All(pickups, p => Assert.Equal("Intro", p.conversationAtPickup));
        Assert.Null(Object.FindObjectOfType<OmniPickup>());
    }

    // Paints with a GameControls brush at the screen point (as the held mouse does; the demo gate keeps an edited
    // map's mouse off, as it keeps unit placement and selection: those are called too); returns the mouse cell.
    static int[] PaintAt(int screenX, int screenY, string brush)
    {
        StartHarness.Run("mouse " + screenX + " " + screenY + "\ncall UICanvas/GameControls " + brush);
        int x, y;
        GameSpace.instance.gameControls.GetMouseCell(out x, out y);
        return new int[] { x, y };
    }

    // Land, terrain, walls (structure) and fields painted at the mouse cell, the title and description,
    // a conversation's page, an amp gem's conversation at pickup and a unit's settings are saved with the map
    // and come back when it is reopened.
    [Fact]
    public void EditorPaintingAndMissionDataAreSavedAndReloaded()
    {
        CreateMap("Delta");
        int[] land = PaintAt(800, 500, "CreateLands 3 2");
        int[] terrain = PaintAt(800, 650, "CreateTerrains 11 2 false");
        int[] wall = PaintAt(900, 500, "CreateStrucs false 2 2 false");
        int[] field = PaintAt(1000, 600, "CreatePointFields 1.5 2 false");
        const string Settings = Panes + "/CommonUnitEditor/unitCommonSettingsPanel";
        const string Pages = "UICanvas/EditConversationsPanel/conversationPagesGO/ConversationPageEditPanel(Clone)";
        // A custom image picked in the file browser from its box's Select button.
        const string Box = "UICanvas/CustomImagesPanel/Group0/CustomImageBox(Clone)";
        Texture2D red = new Texture2D(32, 32);
        red.SetPixels(0, 0, 32, 32, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(Color.red, 32 * 32)));
        string png = FileManager.GetBaseDataDir() + "red.png";
        File.WriteAllBytes(png, red.EncodeToPNG());
        // The amp gem's conversation dropdown: NONE, MISSION_START, MISSION_END, Intro.
        StartHarness.Run("click " + Panes + "/MissionDataButton\nset UICanvas/SetMissionDataPanel/titleInputField Red Hills\n" +
            "set UICanvas/SetMissionDataPanel/descInputField Hold the hills.\nclick UICanvas/SetMissionDataPanel/CloseButton\n" +
            "click " + Panes + "/ConversationsButton\nset UICanvas/EditConversationsPanel/createTextField Intro\n" +
            "click UICanvas/EditConversationsPanel/CreateButton\nset " + Pages + "/message Welcome, commander.\n" +
            "click UICanvas/EditConversationsPanel/CloseButton\ncall UICanvas/GameControls CreateAmpGem 14 14\nframes 2\ncall AmpGem set_selected true\n" +
            "set " + Panes + "/AmpGemEditor/conversationDropdown 3\nclick " + Panes + "/AmpGemEditor/ApplyButton\n" +
            "call UICanvas/GameControls CreateCommonUnit 20 20\nframes 2\ncall PRPLCORE set_selected true\n" +
            "set " + Settings + "/maxHealthInput 50\nclick " + Panes + "/CommonUnitEditor/ApplyButton\n" +
            "click " + Panes + "/CustomImagesPanelButton\nclick \"" + Box + "/SelectButton\"\npick " + png + "\n" + Save + "\n" + Leave);
        StartHarness.Run("click " + Row("Delta") + "/EditButton\nframes 30");

        Assert.Equal(3, Land.instance.GetLand(land[0], land[1]));
        Assert.Equal(0, Land.instance.GetLand(land[0] + 3, land[1]));
        Assert.Equal(11, GameSpace.instance.plasma.GetTerrain(terrain[0], terrain[1]));
        Assert.NotNull(GameSpace.instance.customImages.GetUnitImage(0));
        Assert.Equal(Color.red, GameSpace.instance.customImageAtlas.GetPixel(10, 80));   // in the atlas at image 0's place
        Assert.Equal(2, GameSpace.instance.blueStruc.GetStruc(wall[0], wall[1]));
        Assert.Equal("Intro", Object.FindObjectOfType<AmpGem>().conversationAtPickup);
        Assert.True(GameSpace.instance.fields.forceVectorField[field[0] + 1 + field[1] * GameSpace.GRID_WIDTH].x > 0);
        string shown = StartHarness.Run("click " + Panes + "/MissionDataButton\nshow UICanvas/SetMissionDataPanel\n" +
            "click " + Panes + "/ConversationsButton\nset UICanvas/EditConversationsPanel/chosenConversation 2\nframes 2\n" +
            "show UICanvas/EditConversationsPanel\ncall PRPLCORE set_selected true\nshow " + Settings);
        Assert.Contains("titleInputField  \"Red Hills\"", shown);
        Assert.Contains("descInputField  \"Hold the hills.\"", shown);
        Assert.Contains("message  \"Welcome, commander.\"", shown);
        Assert.Contains("maxHealthInput  \"50\"", shown);
    }

    // Clearing custom image 60 (a 64 px slot) leaves image 61 beside it in the atlas.
    [Fact]
    public void ClearedCustomImageLeavesItsNeighbour()
    {
        CreateMap("Epsilon");
        const string Box = "UICanvas/CustomImagesPanel/Group0/CustomImageBox(Clone)";
        Texture2D red = new Texture2D(64, 64);
        red.SetPixels(0, 0, 64, 64, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(Color.red, 64 * 64)));
        string png = FileManager.GetBaseDataDir() + "red64.png";
        File.WriteAllBytes(png, red.EncodeToPNG());
        StartHarness.Run("click " + Panes + "/CustomImagesPanelButton\nclick \"" + Box + "#62/SelectButton\"\npick " + png + "\n" +
            "click \"" + Box + "#61/ClearButton\"");
        Assert.Equal(Color.red, GameSpace.instance.customImageAtlas.GetPixel(80, 214));   // in the atlas at image 61's place
    }
}
