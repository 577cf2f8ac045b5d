using System;
using System.IO;
using SkywardRay.FileBrowser;
using UnityEngine;
using Xunit;

// The jobs of playing a mission, run through the start's builders and the
// player loop with the typed commands a player uses.
public class PlayJobTests
{
    // From the story spinner into 1Story: the opening panel shows; then start play.
    const string Launch = "frames 60\nclick Canvas/MainMenuPanel/MenuButtons/MissionsButton\nframes 30\n" +
        "click PerspectiveCanvas/ModalStoryPanel/Spinner/Panel1/1Story/LaunchButton\nframes 30";
    // From the story spinner into the prelude: its opening plays.
    const string Prelude = "frames 60\nclick Canvas/MainMenuPanel/MenuButtons/MissionsButton\nframes 30\n" +
        "click PerspectiveCanvas/ModalStoryPanel/Spinner/Panel0/0Prelude/LaunchButton\nframes 30";
    const string Begin = "click UICanvas/OpeningPanel/StartButton\nframes 30";
    const string EndTalk = "click UICanvas/ConversationPanel/skipButton\nframes 5";
    const string Menu = "UICanvas/GameControls/menuPanel/SaveLoadPanel";
    const string Slot = "UICanvas/BuildPanel/buildSlotContainer/InventoryBuildSlot(Clone)/ShipBuildButton";
    const string Ships = "UICanvas/GameControls/shipControlPanel";
    const string Tech = "UICanvas/GameControls/techPanel";
    const string Mine = "UICanvas/GameControls/energyMineControlPanel";
    const string Loadout = "UICanvas/OpeningPanel/EditLoadoutPanel";
    // The HQ (cell 10,16: screen 852,544; a cell is 8 pixels) is picked up with the left button and
    // set down at cell 28,16, ten cells short of the emitter: its own lathe wears the emitter down.
    const string Win = "mouse 852 544\nkey Mouse0\nmouse 1000 544\nkey Mouse0\nframes 900";

    static string SavesDir()
    {
        return FileManager.GetSavesDir("1Story", GameSpace.CATEGORY.STORY, false);
    }

    // The mouse moved onto a cell of the running mission.
    static string MouseAt(int cx, int cy)
    {
        Vector3 p = GameSpace.instance.mainCamera.WorldToScreenPoint(new Vector3(cx * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cy * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0));
        return "mouse " + (int)p.x + " " + (int)p.y + "\n";
    }

    // The count the mission's unit script shows as its text ("ticks N"), one a game tick.
    static int Ticks(string shown)
    {
        return int.Parse(shown.Split("InGameText(Clone)  \"ticks ")[1].Split('"')[0]);
    }

    [Fact]
    public void StoryMissionLoadsShowsItsOpeningAndTalkThenTicks()
    {
        string shown = StartHarness.Start(Launch + "\nshow UICanvas/OpeningPanel\n" + Begin + "\nshow UICanvas/ConversationPanel");
        Assert.Contains("OpeningPanel", shown);
        Conversation talk = GameSpace.instance.conversationsManager.GetConversation("MISSION_START");
        Assert.Contains("uiText  \"" + talk.GetPageAt(0).message.Substring(0, 20), shown);
        // Next and Prev turn its pages; Skip (EndTalk) ends it.
        shown = StartHarness.Run("click UICanvas/ConversationPanel/nextButton\nframes 30\nshow UICanvas/ConversationPanel");
        Assert.Contains("uiText  \"" + talk.GetPageAt(1).message.Substring(0, 20), shown);
        shown = StartHarness.Run("click UICanvas/ConversationPanel/prevButton\nframes 30\nshow UICanvas/ConversationPanel");
        Assert.Contains("uiText  \"" + talk.GetPageAt(0).message.Substring(0, 20), shown);

        shown = StartHarness.Run(EndTalk + "\nframes 300\nshow UICanvas/GameTimeText\nshow GameSpace/redParticlesText\nshow InGameCanvas");
        Assert.Contains("GameTimeText  \"0:10.", shown);
        int particles = int.Parse(shown.Split("redParticlesText  \"")[1].Split('"')[0]);
        Assert.True(particles > 0, "the emitter emits");
        Assert.InRange(Ticks(shown), 290, 310);   // the unit's CRPL core ran each tick

        // The prelude's opening shows its panels in turn, each turning itself off, then hands play back.
        Assert.Contains("SpecialOpening\n    T0", StartHarness.Start(Prelude + "\nshow UICanvas").Replace("\r", ""));
        Assert.True(GameSpace.instance.paused);
        Assert.DoesNotContain("SpecialOpening", StartHarness.Run("frames 600\nshow UICanvas"));
        Assert.False(GameSpace.instance.paused);
        Assert.True(GameSpace.instance.updateCount > 0);
        // Its Skip hands play back at once.
        Assert.DoesNotContain("SpecialOpening", StartHarness.Start(Prelude + "\nclick UICanvas/SpecialOpening/SkipButton\nshow UICanvas"));
        Assert.False(GameSpace.instance.paused);
    }

    [Fact]
    public void BuildPlaceAndOrderAShipBuyAnUpgradePauseStepAndScreenshot()
    {
        // The lathe ship of the build panel, placed with the mouse above the HQ (cell 9,26), then
        // selected by its button: the ship control panel shows its lathe and cycles the lathe's mode.
        // First the opening's loadout editor, on the first slot's ship: closing it with the ship
        // renamed asks to apply, and the confirm panel applies it.
        string shown = StartHarness.Start(Launch + "\nset " + Loadout + "/nameInputField Lathe2\nclick " + Loadout + "/closeButton\nshow " + Loadout);
        Assert.Contains("confirmPanel", shown);
        StartHarness.Run("click " + Loadout + "/confirmPanel/ApplyButton");
        Assert.False(GameSpace.instance.openingPanel.elop.gameObject.activeSelf);
        Assert.False(GameSpace.instance.openingPanel.elop.buildShipContainerDirty);
        StartHarness.Run(Begin + "\n" + EndTalk + "\nclick \"" + Slot + "\"\nmouse 852 624\nkey Mouse0\nframes 30");
        Assert.Equal(2, GameSpace.instance.commandModules.Count);
        shown = StartHarness.Run("show \"" + Slot + "\"\nclick \"" + Slot + "\"\nshow " + Ships);
        Assert.Contains("energySlider", shown);   // the button follows its built ship
        Assert.Contains("latheButton\n    StatusText  \"ON\"", shown.Replace("\r", ""));
        Assert.Contains("StatusText  \"EMITTERS\"", StartHarness.Run("click " + Ships + "/latheButton\nshow " + Ships + "/latheButton"));

        // The tech button opens the upgrade panel (play pauses); the mission's phasic buys a level. A level
        // returned gives its phasic back and returns the upgrades that depend on it (LAND_PRODUCTION).
        shown = StartHarness.Run("click GameSpace/techUpgradeButtonManager\nclick " + Tech + "/MINE_PRODUCTION/buyButton\nclick " + Tech + "/LAND_PRODUCTION/buyButton\n" +
            "click " + Tech + "/MINE_PRODUCTION/returnButton\nclick " + Tech + "/MINE_PRODUCTION/buyButton\nshow " + Tech);
        Assert.Contains("remnantText  \"Available Phasic: 2\"", shown);
        Assert.Contains("MINE_PRODUCTION\n    levelText  \"1 / 5\"", shown.Replace("\r", ""));
        Assert.Contains("LAND_PRODUCTION\n    levelText  \"0 / 5\"", shown.Replace("\r", ""));
        Assert.True(GameSpace.instance.paused);
        StartHarness.Run("click GameSpace/techUpgradeButtonManager");
        Assert.False(GameSpace.instance.paused);

        // The mission's energy mine sends the placed ship packs: its hull and modules get built
        // and its build button turns green.
        CommandModule ship = null;
        foreach (CommandModule cm in GameSpace.instance.commandModules)
            if (!GameSpace.instance.headquartersShips.Contains(cm))
                ship = cm;
        Assert.True(ship.isBuilding);
        StartHarness.Run("frames 1500");
        Assert.False(ship.isBuilding);
        Assert.True(ship.GetAIBuildComplete(), "the hull is built");
        Assert.Equal(CommandModule.ALERT_STATUS.GREEN, ship.alertStatus);   // and every module
        Assert.Equal(Color.green, GameObject.Find(Slot).GetComponent<BuildShipButton>().image.color);

        StartHarness.Run("frames 30\nkey P");
        Assert.DoesNotContain("ConversationPanel", StartHarness.Run("show UICanvas"));
        int paused = GameSpace.instance.updateCount;
        StartHarness.Run("frames 30");
        Assert.Equal(paused, GameSpace.instance.updateCount);
        StartHarness.Run("key N");
        Assert.Equal(paused + 1, GameSpace.instance.updateCount);

        string dir = Path.GetDirectoryName(FileManager.GetScreenShotFileName());
        int before = Directory.GetFiles(dir, "*.jpg").Length;
        StartHarness.Run("key F12");
        string[] shots = Directory.GetFiles(dir, "*.jpg");
        Assert.Equal(before + 1, shots.Length);
        byte[] jpg = File.ReadAllBytes(shots[shots.Length - 1]);
        Assert.True(jpg.Length > 2 && jpg[0] == 0xFF && jpg[1] == 0xD8, "a JPG");

        // Escape lets the ship go; a click on the mission's energy mine shows the mine's panel, whose
        // range button queues an upgrade in the first slot; Escape closes it again.
        EnergyMine mine = UnityEngine.Object.FindObjectOfType<EnergyMine>();
        Vector3 at = GameSpace.instance.mainCamera.WorldToScreenPoint(mine.transform.position);
        shown = StartHarness.Run("key Escape\nmouse " + (int)at.x + " " + (int)at.y + "\nkey Mouse0\nshow UICanvas/GameControls");
        Assert.Contains("energyMineControlPanel", shown);
        Assert.DoesNotContain("shipControlPanel", shown);
        StartHarness.Run("click " + Mine + "/RangeButton\nframes 1");
        Assert.Equal(EnergyMine.UPGRADE_TYPE.RANGE, mine.upgradeSlots[0].upgradeType);
        Assert.Equal(GameSpace.instance.upgradeRangeSprite, GameObject.Find(Mine + "/UpgradeSlot0").GetComponent<EnergyMineUpgradeSlot>().image.sprite);
        Assert.DoesNotContain("energyMineControlPanel", StartHarness.Run("key Escape\nshow UICanvas/GameControls"));

        // The play button and the speed buttons act as their keys.
        StartHarness.Run("click UICanvas/playPauseButton\nclick UICanvas/speedButton4X");
        Assert.False(GameSpace.instance.paused);
        Assert.Equal(4f, GameSpace.instance.SPEED_MULTIPLE);

        // Play goes on; an omni from the omni button, placed at cell 16,18 (a second is not placed over it: its
        // ghost checks the footprint), once built is sent on with a waypoint clicked while Ctrl is held and a
        // last click, and flies there.
        Func<int, int, string> cell = (cx, cy) => MouseAt(cx, cy) + "key Mouse0\n";
        StartHarness.Run("click UICanvas/speedButton1X\nclick UICanvas/GameControls/omniBuildButton\n" + cell(16, 18) + cell(17, 19) + "key Escape");
        Assert.Single(UnityEngine.Object.FindObjectsOfType<LandOmni>());
        StartHarness.Run("frames 900\n" + cell(16, 18) +
            "hold LeftControl\n" + cell(21, 18) + "release LeftControl\n" + cell(26, 23));
        LandOmni omni = UnityEngine.Object.FindObjectOfType<LandOmni>();
        Assert.Equal(2, omni.landMoveTargets.Count);
        StartHarness.Run("frames 1500");
        Assert.Equal(26, omni.gameSpaceX);
        Assert.Equal(23, omni.gameSpaceY);

        // The wheel turned up zooms the map in a notch.
        float zoom = GameSpace.instance.zoomLevel;
        StartHarness.Run("wheel 1");
        Assert.True(GameSpace.instance.zoomLevel < zoom, "zoomed in");

        // A build button dragged to another slot moves there only while the drag-drop toggle is on.
        const string Fourth = "UICanvas/BuildPanel/buildSlotContainer/InventoryBuildSlot(Clone)#4";
        BuildShipButton button = GameSpace.instance.buildPanel.GetBuildSlot(0).buildShipButton;
        StartHarness.Run("drag " + Slot + " " + Fourth);
        Assert.Same(button, GameSpace.instance.buildPanel.GetBuildSlot(0).buildShipButton);
        StartHarness.Run("set UICanvas/BuildPanel/dragDropToggle true\ndrag " + Slot + " " + Fourth);
        Assert.Null(GameSpace.instance.buildPanel.GetBuildSlot(0).buildShipButton);
        Assert.Same(button, GameSpace.instance.buildPanel.GetBuildSlot(3).buildShipButton);
        Assert.Same(GameSpace.instance.buildPanel.GetBuildSlot(3).transform, button.transform.parent);
    }

    [Fact]
    public void LathingTheGoalEnemyCompletesRestartReloadsAndExitReturnsToTheStoryScreen()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        int destroyed = Achievements.instance.GetStat("STAT_REDSTRUCTURESDESTROYED").val;
        string shown = StartHarness.Run(Win + "\nshow UICanvas/GameControls/missionCompletePanel");
        Assert.Contains("resultText  \"VICTORY !\"", shown);
        Assert.True(File.Exists(FileManager.GetBaseDataDir() + "mcs.dat"));
        Assert.True(MissionCompletionStats.IsMissionComplete("1Story"));
        Assert.True(Achievements.instance.GetAchievementRecord(Achievements.Achievement.ACH_2).achieved);

        // A victory hides the panel's restart: play is kept on and the menu's Restart reloads the mission.
        GameSpace won = GameSpace.instance;
        shown = StartHarness.Run("click UICanvas/GameControls/missionCompletePanel/keepPlayingButton\nclick UICanvas/GameControls/MenuButton\n" +
            "click UICanvas/GameControls/menuPanel/SaveLoadPanel/RestartButton\nframes 30\nshow UICanvas/OpeningPanel\nshow Emitter");
        Assert.NotSame(won, GameSpace.instance);
        Assert.Contains("StartButton", shown);
        Assert.Contains("Emitter\n", shown.Replace("\r", ""));

        shown = StartHarness.Run(Begin + "\n" + EndTalk + "\n" + Win + "\n" +
            "click UICanvas/GameControls/missionCompletePanel/exitMissionButton\nframes 60\nshow PerspectiveCanvas/ModalStoryPanel/Spinner/Panel2");
        Assert.Contains("2Story", shown);
        Assert.DoesNotContain("LockCover", shown);
        Assert.True(Achievements.instance.GetStat("STAT_REDSTRUCTURESDESTROYED").val > destroyed);

        // The prelude is won by play: its HQ's lathe reaches the emitter. The special complete panel
        // fades in, shows its message at 6 s and its exit button at 10 s; exit goes on to 1Story.
        StartHarness.Start(Prelude);
        Achievements.instance.GetAchievementRecord(Achievements.Achievement.ACH_1).achieved = false;
        const string Special = "UICanvas/GameControls/specialMissionCompletePanel";
        shown = StartHarness.Run("frames 1200\nshow " + Special);
        Assert.Contains("specialMissionCompletePanel", shown);
        Assert.DoesNotContain("message", shown);
        Assert.True(Achievements.instance.GetAchievementRecord(Achievements.Achievement.ACH_1).achieved);
        shown = StartHarness.Run("frames 180\nshow " + Special);
        Assert.Contains("message", shown);
        Assert.DoesNotContain("exitButton", shown);
        Assert.Contains("exitButton", StartHarness.Run("frames 120\nshow " + Special));
        Assert.Contains("1Story", StartHarness.Run("click " + Special + "/exitButton\nframes 60\nshow PerspectiveCanvas/ModalStoryPanel/Spinner/Panel1"));
    }

    [Fact]
    public void SaveLoadQuickSaveOpenFromDiskAndDelete()
    {
        int saved = Ticks(StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk + "\nframes 60\nshow InGameCanvas\nclick UICanvas/GameControls/MenuButton\n" +
            "set " + Menu + "/saveGameInputField mysave\nclick " + Menu + "/SaveButton"));
        int units = GameSpace.instance.units.Count;
        Assert.True(File.Exists(SavesDir() + "mysave.pf1"));
        // The same name again asks first; No closes the confirm panel, Yes saves over it and closes it.
        Assert.DoesNotContain("confirmSavePanel", StartHarness.Run("show " + Menu));
        Assert.DoesNotContain("confirmSavePanel", StartHarness.Run("click " + Menu + "/SaveButton\nclick " + Menu + "/confirmSavePanel/NoButton\nshow " + Menu));
        Assert.Contains("confirmSavePanel", StartHarness.Run("click " + Menu + "/SaveButton\nshow " + Menu));
        Assert.DoesNotContain("confirmSavePanel", StartHarness.Run("click " + Menu + "/confirmSavePanel/YesButton\nshow " + Menu));

        // Leave returns to the story screen; the card's load panel lists the save, a double click on its row loads it.
        const string Row = "\"PerspectiveCanvas/ModalStoryPanel/LoadGamePanelContainer/LoadGamePanel(Clone)/filePanel/SaveGameEntry(Clone)\"";
        string shown = StartHarness.Run("click " + Menu + "/LeaveButton\nframes 60\n" +
            "click PerspectiveCanvas/ModalStoryPanel/Spinner/Panel1/1Story/LoadLastSaveButton\nframes 10\n" +
            "show PerspectiveCanvas/ModalStoryPanel/LoadGamePanelContainer\nclick " + Row + "\nclick " + Row + "\nframes 30\n" +
            Begin + "\nshow GameSpace/redParticlesText\nshow InGameCanvas");
        Assert.Contains("text  \"mysave\"", shown);
        Assert.Equal(units, GameSpace.instance.units.Count);
        Assert.True(int.Parse(shown.Split("redParticlesText  \"")[1].Split('"')[0]) > 0);
        Assert.True(Ticks(shown) > saved, "the unit's script goes on counting from the saved count");

        StartHarness.Run("key F5\nframes 5");
        Assert.True(File.Exists(SavesDir() + "QuickSave.pf1"));
        GameSpace before = GameSpace.instance;
        shown = StartHarness.Run("key F8\nframes 30\nshow UICanvas/OpeningPanel");
        Assert.NotSame(before, GameSpace.instance);
        Assert.Contains("OpeningPanel", shown);
        Assert.Equal(units, GameSpace.instance.units.Count);

        // The menu lists the saves newest first; Name sorts them by name, Time back.
        shown = StartHarness.Run("click UICanvas/GameControls/MenuButton\nframes 5\nshow " + Menu + "/saveGameFilePanel");
        Assert.True(shown.IndexOf("QuickSave") < shown.IndexOf("mysave"));
        shown = StartHarness.Run("click " + Menu + "/NameSortButton\nframes 1\nshow " + Menu + "/saveGameFilePanel\nclick " + Menu + "/TimeSortButton");
        Assert.True(shown.IndexOf("mysave") < shown.IndexOf("QuickSave"));

        // Delete asks first too; No keeps the save.
        Assert.DoesNotContain("confirmDeletePanel", StartHarness.Run("set " + Menu + "/saveGameInputField mysave\nshow " + Menu));
        Assert.Contains("confirmDeletePanel", StartHarness.Run("click " + Menu + "/DeleteButton\nshow " + Menu));
        StartHarness.Run("click " + Menu + "/confirmDeletePanel/NoButton\nclick " + Menu + "/DeleteButton\nclick " + Menu + "/confirmDeletePanel/YesButton");
        Assert.False(File.Exists(SavesDir() + "mysave.pf1"));

        // Restart loads the mission again as it was started (the quick save).
        before = GameSpace.instance;
        Assert.Contains("OpeningPanel", StartHarness.Run("click " + Menu + "/RestartButton\nframes 30\nshow UICanvas/OpeningPanel"));
        Assert.NotSame(before, GameSpace.instance);

        // The main menu's Load from file is hidden by the game (its handler is called).
        StartHarness.Run("click UICanvas/GameControls/MenuButton\nclick " + Menu + "/LeaveButton\nframes 60\ncall MainMenu LoadMissionClicked");
        Assert.True(SkywardFileBrowser.Pick(SavesDir() + "QuickSave.pf1"));
        shown = StartHarness.Run("frames 30\nshow UICanvas/OpeningPanel");
        Assert.Contains("OpeningPanel", shown);
        Assert.Equal("1Story", GameSpace.instance.GUID);
    }

    [Fact]
    public void GoalNotMetWhileTheGoalEnemyStands()
    {
        string shown = StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk + "\nframes 150\nshow UICanvas/GameControls");
        Assert.DoesNotContain("missionCompletePanel", shown);
        Assert.Contains("Emitter", StartHarness.Run("show Emitter"));
    }

    [Fact]
    public void MissingQuickSaveKeepsTheGameAndADamagedSaveOpensAnEmptyDefaultMap()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        GameSpace game = GameSpace.instance;
        if (File.Exists(SavesDir() + "QuickSave.pf1"))
            File.Delete(SavesDir() + "QuickSave.pf1");
        StartHarness.Run("key F8\nframes 30");
        Assert.Same(game, GameSpace.instance);

        // A damaged save preloads as the default 100 x 100 map and loads nothing onto it.
        Directory.CreateDirectory(SavesDir());
        File.WriteAllBytes(SavesDir() + "damaged.pf1", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        StartHarness.Run("click UICanvas/GameControls/MenuButton\nset " + Menu + "/saveGameInputField damaged\n" +
            "click " + Menu + "/LoadButton\nframes 30");
        Assert.NotSame(game, GameSpace.instance);
        Assert.Equal(100, GameSpace.GAMESPACE_WIDTH);
        Assert.Empty(GameSpace.instance.units);
    }

    // The game scene holds a prefab for each unit GameControls creates; each one, placed at
    // the mouse in a running mission, plays 300 ticks without an error.
    [Fact]
    public void EveryUnitTheEditorCreatesRunsInAMissionWithoutErrors()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        Assert.Equal("", StartHarness.Errors(() =>
        {
            int i = 0;
            foreach (System.Reflection.MethodInfo m in typeof(GameControls).GetMethods())
                if (m.Name.StartsWith("Create") && m.GetParameters().Length == 0 && m.ReturnType == typeof(void))
                {
                    StartHarness.Run("mouse " + (300 + (i % 8) * 170) + " " + (250 + (i / 8) * 150) + "\ncall UICanvas/GameControls " + m.Name);
                    i++;
                }
            StartHarness.Run("frames 300");
        }));
    }

    // A module taken in the opening's loadout editor and put back (entering hull edit returns it) adds no
    // module to the stock once applied.
    [Fact]
    public void ReturnedLoadoutModuleAddsNoStock()
    {
        string shown = StartHarness.Start(Launch + "\nclick " + Loadout + "/laserInventoryButton\nclick " + Loadout + "/hullEditPanel/editHullButton\n" +
            "click " + Loadout + "/hullEditPanel/editSubpanel/DoneButton\nclick " + Loadout + "/applyButton\nshow " + Loadout + "/laserInventoryButton");
        Assert.Contains("AmtText  \"0\"", shown);
    }

    // The build panel's ship set down with its hull right beside the HQ's (one cell lower than where the build-and-order test sets it down)
    // is refused: a ship needs a cell of clearance.
    [Fact]
    public void ShipTouchingTheHQIsNotPlaced()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk + "\nclick \"" + Slot + "\"\nmouse 852 608\nkey Mouse0\nframes 30");
        Assert.Single(GameSpace.instance.commandModules);
    }

    // A target search reaches the outer ring of coarse cells: from cell 5 (the last cell of coarse
    // cell 1) a particle two cells away sits in coarse cell 2, inside the radius 2.
    [Fact]
    public void ShipTargetSearchFindsAParticleInTheOuterCoarseRing()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        Particle p = Particles.instance.CreateParticleGameSpaceCoords(7, 5, Vector3.zero, Particle.ParticleType.FREE, false, null);
        Vector3 at = new Vector3(5 * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 5 * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0);
        Assert.Same(p, Ship.FindNearestEnemy(at, 2, false, true));
    }

    // A wall search reaches the next coarse cell: from cell 2 (the last cell of coarse cell 0) a
    // built wall at cell 4 lies inside the radius 2.
    [Fact]
    public void WallSearchFindsABuiltCellInTheNextCoarseCell()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        GameSpace.instance.redStruc.SetStruc(4, 2, 1001);
        int x, y;
        GameSpace.instance.redStruc.GetNearestStruc(2, 2, 2, true, out x, out y);
        Assert.Equal(4, x);
        Assert.Equal(2, y);
    }

    // A derelict that the lathe destroys reports its destruction once it is destroyed, not on a hit.
    [Fact]
    public void DerelictReportsDestroyedOnlyWhenDestroyed()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        TiconParticleBurst t = (TiconParticleBurst)GameSpace.instance.gameControls.CreateTiconParticleBurst(20, 30);
        t.latheDestroys = true;
        t.health = 10;
        StringWriter log = new StringWriter();
        TextWriter stdout = Console.Out;
        Console.SetOut(log);
        try
        {
            t.Damage(1);
            Assert.DoesNotContain("DESTROYED", log.ToString());
            t.Damage(20);
            Assert.Contains("DERELICT STRUCTURE DESTROYED", log.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
        }
    }

    // A stunner wave delay of 0 (the emitter's and the stunner spawner's editors take it) is raised to the
    // half-second minimum before the wave countdown divides by it: the mission plays on without an error.
    [Fact]
    public void ZeroStunnerWaveDelayPlaysWithoutErrors()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        StunnerSpawner spawner = (StunnerSpawner)GameSpace.instance.gameControls.CreateStunnerSpawner(30, 30);
        spawner.stunnerWaveInitialDelay = 0;
        spawner.stunnerWaveDelay = 0;
        foreach (GravityWell emitter in GameSpace.instance.emitters)
        {
            emitter.stunnerWaveCount = 1;
            emitter.stunnerWaveInitialDelay = 0;
            emitter.stunnerWaveDelay = 0;
        }
        Assert.Equal("", StartHarness.Errors(() => StartHarness.Run("frames 5")));
    }

    // A unit set to the enemy side and made a mission goal (as the editor's common settings do) is still a
    // goal enemy after the game is saved and loaded.
    [Fact]
    public void EnemyGoalUnitStaysAGoalAfterSaveAndLoad()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        UnitManager unit = GameSpace.instance.gameControls.CreateTotem(40, 30);
        unit.enemy = true;
        unit.isGoal = true;
        int uid = unit.UID;
        GameSpace game = GameSpace.instance;
        StartHarness.Run("frames 2\nclick UICanvas/GameControls/MenuButton\nset " + Menu + "/saveGameInputField goalsave\nclick " + Menu + "/SaveButton\n" +
            "click " + Menu + "/LoadButton\nframes 30");
        Assert.NotSame(game, GameSpace.instance);
        Assert.Contains(GameSpace.instance.goalEnemies, o => o is Totem && ((Totem)o).UID == uid);
        File.Delete(SavesDir() + "goalsave.pf1");
    }

    // An omni saved while it lands (its emptied move list is not written) lands after the load
    // without an error. Land is raised at its target (1Story has none) with the editor's brush.
    [Fact]
    public void AnOmniSavedWhileLandingLandsAfterLoad()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        StartHarness.Run(MouseAt(26, 23) + "call UICanvas/GameControls CreateLands 2 9\nclick UICanvas/GameControls/omniBuildButton\n" +
            MouseAt(16, 18) + "key Mouse0\nkey Escape\nframes 900\n" + MouseAt(16, 18) + "key Mouse0\n" + MouseAt(26, 23) + "key Mouse0\nkey Escape");
        LandOmni omni = UnityEngine.Object.FindObjectOfType<LandOmni>();
        for (int i = 0; i < 600 && omni.currentLandUnitState != LandUnitManager.LAND_UNIT_STATE.LANDING; i++)
            StartHarness.Run("frames 1");
        StartHarness.Run("key F5\nframes 1\nkey F8\nframes 30\nclick UICanvas/OpeningPanel/StartButton");
        omni = UnityEngine.Object.FindObjectOfType<LandOmni>();
        Assert.Equal(LandUnitManager.LAND_UNIT_STATE.LANDING, omni.currentLandUnitState);
        Assert.Equal("", StartHarness.Errors(() => StartHarness.Run("frames 60")));
        Assert.Equal(LandUnitManager.LAND_UNIT_STATE.LANDED, omni.currentLandUnitState);
    }

    // A player's emitter, once emitter control is on line, pulls with its field; set OFF on its control
    // panel, the field is taken away at once.
    [Fact]
    public void EmitterSetOffOnItsPanelTakesItsFieldAway()
    {
        StartHarness.Start(Launch + "\n" + Begin + "\n" + EndTalk);
        GameSpace.instance.phasic = 1000;
        Assert.True(UpgradeManager.instance.Purchase(UpgradeManager.TYPE.EMITTER));
        GravityWell emitter = (GravityWell)GameSpace.instance.gameControls.CreateEmitter(30, 26);
        emitter.enemy = false;
        StartHarness.Run("frames 930");
        Vector3[] field = GameSpace.instance.fields.redModuleForceVectorField;
        int near = emitter.gameSpaceX - 3 + emitter.gameSpaceY * GameSpace.GRID_MODULEGRIDWIDTH;
        Assert.NotEqual(Vector3.zero, field[near]);
        StartHarness.Run(MouseAt(emitter.gameSpaceX, emitter.gameSpaceY) + "key Mouse0\nset UICanvas/GameControls/emitterControlPanel/emitterControlGO/emitterControl 2\nframes 2");
        Assert.Equal(EmitterController.FIRE_MODE.OFF, emitter.emitterController.fireMode);
        Assert.Equal(Vector3.zero, field[near]);
    }
}
