// The game scene (LoadingScreen.GAME_SCENE): GameSpace with its singletons, the UI root GameControls, the
// unit and effect prefabs it instantiates and its object pools.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly Assembly s_game = typeof(GameSpace).Assembly;

    // Each GameObject field of GameSpace named "...Prefab" points at a prefab asset of the same name. A
    // unit prefab holds its unit class (the field's name: landRelayPrefab holds LandRelay), a module
    // prefab its module (moduleCannonPrefab: CannonModule), a ghost the ghost that follows the mouse.
    static void RegisterGamePrefabs()
    {
        foreach (FieldInfo f in typeof(GameSpace).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (f.FieldType == typeof(GameObject) && f.Name.EndsWith("Prefab"))
            {
                string name = f.Name;
                Type holds = PrefabClass(name);
                Resources.RegisterPrefab("Prefabs/Game/" + name, delegate
                {
                    GameObject go = new GameObject(char.ToUpperInvariant(name[0]) + name.Substring(1, name.Length - 7));
                    if (holds != null)
                        go.AddComponent(holds);
                    PrefabParts(go, name);
                    return go;
                });
            }
        UiPrefab("InventoryBuildSlot", typeof(InventoryBuildSlot), typeof(DropMe));   // a build button dropped on it moves there
        UiPrefab("BuildShipButton", typeof(Image), typeof(BuildShipButton));   // the loadout editor tints the chosen one
        Resources.RegisterPrefab("Prefabs/ScriptListEntry", delegate
        {
            ScriptListEntry entry = Ui("ScriptListEntry", null).AddComponent<ScriptListEntry>();   // a script of the map: Edit opens its file, Delete asks first
            LabelledButton("EditButton", entry.transform, "Edit", entry.EditButtonClicked);
            LabelledButton("DeleteButton", entry.transform, "Delete", entry.DeleteButtonClicked);
            return entry.gameObject;
        });
        Resources.RegisterPrefab("Prefabs/ScriptListOnUnitItem", delegate
        {
            ScriptListOnUnitItem item = Ui("ScriptListOnUnitItem", null, typeof(Image), typeof(ScriptListOnUnitItem)).GetComponent<ScriptListOnUnitItem>();
            UnityEngine.Object.DestroyImmediate(item.commonUnitEditor.gameObject);   // no editor of its own: CommonUnitEditor.Refresh sets the one it belongs to
            LabelledButton("MoveUpButton", item.transform, "Up", item.MoveUpButtonClicked);
            LabelledButton("MoveDownButton", item.transform, "Down", item.MoveDownButtonClicked);
            LabelledButton("DeleteButton", item.transform, "Delete", item.DeleteButtonClicked);
            return item.gameObject;
        });
        UiPrefab("VarListEntry", typeof(VarListEntry));
        Resources.RegisterPrefab("Prefabs/CustomImageBox", delegate
        {
            CustomImageBox box = Ui("CustomImageBox", null).AddComponent<CustomImageBox>();   // its image picked in the file browser, or cleared
            LabelledButton("SelectButton", box.transform, "Select", box.SelectButtonClicked);
            LabelledButton("ClearButton", box.transform, "Clear", box.ClearButtonClicked);
            return box.gameObject;
        });
        Resources.RegisterPrefab("Prefabs/ConversationPageEditPanel", BuildConversationPageEditPanel);
        Resources.RegisterPrefab("Prefabs/Game/InGameText", delegate { return Ui("InGameText", null, typeof(Text)); });
        foreach (Type t in new Type[] { typeof(SimpleTKFrameAnimator), typeof(HullBuildEffectManager), typeof(Packet), typeof(Pack),
            typeof(Phasic), typeof(LandPack), typeof(LandCollectionEffectPack) })
        {
            Type holds = t;
            Resources.RegisterPrefab("Prefabs/Pool/" + t.Name, delegate { return new GameObject(holds.Name, holds, typeof(SpriteRenderer)); });
        }
    }

    // What a prefab holds beside its class: a unit's or module's sprite, the parts its code gets with
    // GetComponent, a mesh for each display, and its parts' fields that point back at the unit.
    static void PrefabParts(GameObject go, string field)
    {
        Component unit = go.GetComponent<UnitManager>();
        if (unit == null)
            unit = go.GetComponent<Module>();
        if ((unit != null || go.GetComponent<UnitGhost>() != null || go.GetComponent<LandUnitMoveGhost>() != null) && go.GetComponent<tk2dSprite>() == null)
            go.AddComponent<tk2dSprite>();
        if (field == "moduleLathePrefab" || field == "landLathePrefab" || field == "landOmniPrefab")
        {
            go.AddComponent<LatheWeapon>();
            if (field == "landOmniPrefab")
            {
                go.GetComponent<LandOmni>().landMovable = true;   // an omni lifts off and lands where it is sent
                go.GetComponent<LandOmni>().barrel.AddComponent<MeshRenderer>();   // drawn above the land while it flies
            }
        }
        else if (field.StartsWith("ghostLand") && !field.EndsWith("MovePrefab"))
            go.GetComponent<UnitGhost>().isLandUnit = true;   // a land unit's ghost checks its footprint: even land, no unit on it
        else if (field == "mireSpawnerPrefab")
        {
            go.GetComponent<MireSpawner>().arms1.AddComponent<tk2dSprite>();
            go.GetComponent<MireSpawner>().arms2.AddComponent<tk2dSprite>();
        }
        else if (field == "shipPickupPrefab")
            go.GetComponent<ShipPickup>().sprite.AddComponent<SpriteRenderer>();
        else if (field.EndsWith("PathPrefab") && go.GetComponent<MeshFilter>() == null)
            go.AddComponent<MeshFilter>();   // pack, packet and ship-ghost paths draw a mesh
        else if (field == "moduleParticleBeamPrefab")
            go.AddComponent<ParticleBeamLineManager>();
        else if (field == "moduleSpacePrefab")
            go.AddComponent<SpaceBeamLineManager>();
        else if (field == "barPrefab" || field == "crossHairsPrefab")
            go.AddComponent<SpriteRenderer>();
        else if (field == "selectionPrefab")
            go.AddComponent<tk2dSlicedSprite>();
        else if (field == "cargoDronePrefab")
            go.GetComponent<UnitManager>().hasEnergyBar = true;
        else if (field == "emitterPrefab" || field == "energySourcePrefab")
        {
            go.AddComponent<SimpleTKLoopAnimator>();
            if (field == "emitterPrefab")
                go.GetComponent<GravityWell>().emitterController.gameObject.AddComponent<tk2dSprite>();   // dimmed below full efficiency
        }
        else if (field == "commonUnitPrefab")
        {
            GameObject image = go.GetComponent<CommonUnit>().customImagePrefab;
            image.AddComponent<MeshFilter>();
            image.AddComponent<MeshRenderer>();
            image.AddComponent<CustomImageManager>();
        }
        else if (field == "totemDamageEffectPrefab")
            go.AddComponent<ParticleSystem>();
        else if (field == "shipGhostPrefab")
            go.GetComponent<ShipGhostDisplay>().moduleRangeIndicatorPrefab.AddComponent<ModuleRangeIndicator>();
        else if (field == "stunnerSpawnerPrefab" || field == "doppelSpawnerPrefab" || field == "shipSpawnerPrefab")
        {
            // A spawner's tinted top sprite and its two turning arms.
            foreach (string part in new string[] { "top", "arms1", "arms2" })
            {
                GameObject p = (GameObject)unit.GetType().GetField(part).GetValue(unit);
                if (part == "top")
                    p.AddComponent<tk2dSprite>();
                else if (part == "arms1" && field == "shipSpawnerPrefab")
                    p.AddComponent<Torus>();   // the ship spawner's ring, with its renderer
                else
                    p.AddComponent<MeshRenderer>();
            }
        }
        else if (field == "shipBuildButtonPrefab")
        {
            go.AddComponent<Image>();   // the loadout editor tints the chosen one
            go.AddComponent<DragMe>();   // dragged to another slot while the build panel's drag-drop toggle is on
            BuildShipButton button = go.GetComponent<BuildShipButton>();
            button.deleteButton.onClick.AddListener(button.OnDeleteClicked);   // shown while editing or on the opening panel
        }
        else if (field == "energyMinePrefab")
        {
            EnergyMine mine = go.GetComponent<EnergyMine>();
            mine.rangeIndicator.AddComponent<Disk>();
            mine.upgradeSlotImages = new tk2dSprite[12];   // where each upgrade slot's packs go
            for (int i = 0; i < 12; i++)
            {
                mine.upgradeSlotImages[i] = new GameObject("upgradeSlot" + i).AddComponent<tk2dSprite>();
                mine.upgradeSlotImages[i].transform.SetParent(go.transform, false);
            }
        }
        foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            if (ps.GetComponent<ParticleSystemManager>() == null)
                ps.gameObject.AddComponent<ParticleSystemManager>();
        foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if ((mb.GetType().Name.EndsWith("Display") || mb.GetType().Name.EndsWith("LineManager")) && mb.GetComponent<Renderer>() == null)
            {
                if (mb.GetComponent<MeshFilter>() == null)
                    mb.gameObject.AddComponent<MeshFilter>();
                mb.gameObject.AddComponent<MeshRenderer>();
            }
            if (unit != null && mb != unit)
                foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.FieldType.IsInstanceOfType(unit) && f.FieldType != typeof(Component) && f.GetValue(mb) == null)
                        f.SetValue(mb, unit);
        }
    }

    static Type PrefabClass(string field)
    {
        string name = char.ToUpperInvariant(field[0]) + field.Substring(1, field.Length - "Prefab".Length - 1);
        if (name.StartsWith("Ghost"))
            return name == "GhostPiece" ? typeof(PieceGhost) : name.EndsWith("Move") ? typeof(LandUnitMoveGhost) : typeof(UnitGhost);
        if (name == "Emitter")
            return typeof(GravityWell);
        if (name == "ShipGhost")
            return typeof(ShipGhostDisplay);
        if (name == "ShipBuildButton")
            return typeof(BuildShipButton);
        if (name.StartsWith("Module") && s_game.GetType(name) == null)
            name = name.Substring("Module".Length) + "Module";
        Type t = s_game.GetType(name) ?? s_game.GetType(name + "Manager");   // simpleLinePrefab: SimpleLineManager
        return t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract ? t : null;
    }

    // The Poolable each ObjectPool of GameSpace hands out.
    static string PoolClass(string field)
    {
        switch (field)
        {
            case "hullBuildEffectObjectPool": return "HullBuildEffectManager";
            case "packetPool": return "Packet";
            case "packPool": return "Pack";
            case "phasicPool": return "Phasic";
            case "landPackPool": return "LandPack";
            case "landCollectionEffectPackPool": return "LandCollectionEffectPack";
            default: return "SimpleTKFrameAnimator";   // the frame-animated effects (TK*, explosions, trails)
        }
    }

    static void BuildGame()
    {
        Camera cam = MainCamera("Main Camera");
        Canvas achievementCanvas = NewCanvas("AchievementCanvas");
        AchievementsObject();

        GameObject root = Ui("GameSpace", null);   // a RectTransform, so the UI its fields point at gets one too
        GameSpace gs = root.AddComponent<GameSpace>();
        gs.mainCamera = Host(gs.mainCamera, cam.gameObject);
        gs.audioControllerRef = Swap(gs.audioControllerRef, Asset("Prefabs/AudioController"));
        gs.skin = ScriptableObject.CreateInstance<GUISkin>();
        gs.skin.customStyles = new GUIStyle[] { new GUIStyle { name = "message" } };
        gs.inGameTextPrefab = Host(gs.inGameTextPrefab, Asset("Prefabs/Game/InGameText"));
        foreach (FieldInfo f in typeof(GameSpace).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType == typeof(GameObject) && f.Name.EndsWith("Prefab"))
                f.SetValue(gs, Swap((GameObject)f.GetValue(gs), Asset("Prefabs/Game/" + f.Name)));
            else if (f.FieldType == typeof(Sprite) && f.GetValue(gs) == null)
                f.SetValue(gs, NewSprite(f.Name));
        }
        gs.fileBrowserPanelPrefab = Swap(gs.fileBrowserPanelPrefab, Asset("Prefabs/FileBrowserPanel"));   // picks a custom image
        gs.customImageAtlas = new Texture2D(2048, 2048);     // the custom images' atlases, 2048 pixels square
        gs.customImagePPAtlas = new Texture2D(2048, 2048);

        // The singletons: mesh-drawn layers (Plasma and Land find their 16 submeshes by name).
        Layer(gs.particles, "Particles");
        Layer(gs.walls, "Walls");
        Layer(gs.bonds, "Bonds");
        Layer(gs.emergentTrails, "EmergentTrails");
        Layer(gs.trails, "Trails");
        Place(gs.fields, "Fields", null, true);
        Place(gs.redStruc, "RedStruc", null, true);
        gs.redStruc.red = true;
        Place(gs.blueStruc, "BlueStruc", null, true);
        GameObject plasma = Layer(gs.plasma, "Plasma");
        GameObject land = Layer(gs.land, "Land");
        for (int i = 0; i < 16; i++)
        {
            new GameObject("PlasmaSubmesh" + i, typeof(MeshFilter), typeof(MeshRenderer), typeof(PlasmaSubmesh)).transform.SetParent(plasma.transform, false);
            new GameObject("LandSubmesh" + i, typeof(MeshFilter), typeof(MeshRenderer), typeof(LandSubmesh)).transform.SetParent(land.transform, false);
        }
        foreach (Camera c in new Camera[] { gs.uiPerspectiveCamera, gs.flatCanvasCamera, gs.backgroundCamera, gs.powerAreaCamera,
            gs.plasmaCamera, gs.rangeIndicatorCamera, gs.particleCamera, gs.landCamera })
            c.transform.SetParent(cam.transform, false);
        gs.particleCamera.gameObject.AddComponent<ParticleRenderer>();   // told the target size before a screenshot's pass

        // The canvases (UI scale applies to each).
        Transform ui = Canvas(Place(gs.UICanvas, "UICanvas", null, true));
        Transform flat = Canvas(Place(gs.flatCanvas, "FlatCanvas", null, true));
        Canvas(Place(gs.inGameCanvas, "InGameCanvas", null, true));
        Canvas(Place(gs.worldSpaceCanvas, "WorldSpaceCanvas", null, true));
        gs.canvases = new Canvas[] { ui.GetComponent<Canvas>(), flat.GetComponent<Canvas>() };

        new GameObject("GameEventManager").AddComponent<GameEventManager>();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        DebugText debugText = Ui("DebugText", ui).AddComponent<DebugText>();   // a RectTransform: collapsing resizes it
        LabelledButton("CollapseButton", debugText.transform, "_", debugText.CollapseButtonClicked);
        LabelledButton("ClearButton", debugText.transform, "Clear", debugText.ClearButtonClicked);
        Place(gs.editorPanel, "EditorPanel", ui, false);
        EditorPanes(gs.gameControls, gs.editorPanel.transform);
        Place(gs.debugPanel, "DebugPanel", ui, false);
        Place(gs.specialOpeningPanel, "SpecialOpening", ui, false);
        // The prelude's opening shows T0-T6 in turn; each fades in and out, then turns itself off.
        SpecialOpening opening = gs.specialOpeningPanel;
        foreach (GameObject t in new GameObject[] { opening.T0, opening.T1, opening.T2, opening.T3, opening.T4, opening.T5, opening.T6 })
            t.AddComponent<FadeOut>().gameObject.SetActive(false);
        opening.backgroundCanvas.AddComponent<SpecialOpeningBackground>();
        LabelledButton("SkipButton", opening.transform, "Skip", opening.Skip);   // ends the opening, as the talk's Skip ends the talk
        // The special and final complete panels show their message and exit button as they fade in.
        foreach (GameObject reveal in new GameObject[] { gs.gameControls.specialMissionCompletePanel.message, gs.gameControls.specialMissionCompletePanel.exitButton,
            gs.gameControls.finalMissionCompletePanel.message, gs.gameControls.finalMissionCompletePanel.exitButton })
            reveal.SetActive(false);
        OnClick(gs.gameControls.specialMissionCompletePanel.exitButton, gs.gameControls.specialMissionCompletePanel.ExitMission);
        OnClick(gs.gameControls.finalMissionCompletePanel.exitButton, gs.gameControls.finalMissionCompletePanel.ExitMission);
        Place(gs.conversationPanel, "ConversationPanel", ui, false);
        Label("Text", gs.conversationPanel.nextButton.transform, "NEXT >");
        gs.conversationPanel.prevButton.onClick.AddListener(gs.conversationPanel.OnPrevClicked);
        gs.conversationPanel.nextButton.onClick.AddListener(gs.conversationPanel.OnNextClicked);
        gs.conversationPanel.skipButton.onClick.AddListener(gs.conversationPanel.OnSkipClicked);
        gs.conversationPanel.characterImages = new Sprite[ConversationPanel.characterNames.Length];
        for (int i = 0; i < ConversationPanel.characterNames.Length; i++)
            gs.conversationPanel.characterImages[i] = NewSprite(ConversationPanel.characterNames[i]);
        Place(gs.importantMessage, "ImportantMessage", ui, false);
        Place(gs.gameTimeText, "GameTimeText", ui, true);
        Transform emergents = Ui("EmergentCounts", ui).transform;   // shown while emergents exist
        Place(gs.redEmergentText, "RedEmergentText", emergents, true);
        Place(gs.blueEmergentText, "BlueEmergentText", emergents, true);
        foreach (GameObject button in new GameObject[] { gs.playPauseButton, gs.muteButton, gs.speedButtonHalfX, gs.speedButton1X,
            gs.speedButton2X, gs.speedButton4X })
        {
            button.transform.SetParent(ui, false);
            button.AddComponent<Image>();
        }
        // Each acts as its key does (InputManager): Pause, Mute; a speed button sets its one of the speed keys' steps.
        OnClick(gs.playPauseButton, gs.gameControls.PlayPauseButtonClicked);
        OnClick(gs.muteButton, gs.gameControls.MuteButtonClicked);
        GameObject[] speedButtons = { gs.speedButtonHalfX, gs.speedButton1X, gs.speedButton2X, gs.speedButton4X };
        for (int i = 0; i < speedButtons.Length; i++)
        {
            int step = i;   // 0.5, 1, 2, 4
            OnClick(speedButtons[i], delegate { gs.gameControls.SpeedButtonClicked(step); });
        }

        // GameControls: the UI root with its panels, the opening one shared with GameSpace.
        GameControls controls = Place(gs.gameControls, "GameControls", ui, true).GetComponent<GameControls>();
        controls.openingPanel = Host(controls.openingPanel, Place(gs.openingPanel, "OpeningPanel", ui, false));
        OpeningLoadout(controls.openingPanel);
        LabelledButton("StartButton", controls.openingPanel.transform, "Start", controls.openingPanel.StartClicked);
        MissionDataPanels(controls, ui, gs.editorPanel.transform);
        MapEditorShipBrowser(controls, ui, gs.editorPanel.transform);
        // A victory shows the mission's online score table (queried when it first shows).
        ScoreRows(controls.missionCompletePanel.scoresGameObject.AddComponent<ScoreTable>(), true);
        controls.missionCompletePanel.exitMissionButton.onClick.AddListener(controls.missionCompletePanel.ExitMission);
        controls.missionCompletePanel.keepPlayingButton.onClick.AddListener(controls.missionCompletePanel.KeepPlaying);
        controls.missionCompletePanel.restartPlayingButton.onClick.AddListener(controls.missionCompletePanel.Restart);
        foreach (Component panel in new Component[] { controls.missionCompletePanel, controls.finalMissionCompletePanel,
            controls.specialMissionCompletePanel, controls.shipControlPanel, controls.energyMineControlPanel, controls.landEnergyMineControlPanel,
            controls.landOmniControlPanel, controls.landHarvesterControlPanel, controls.emitterControlPanel, controls.ampGemFactoryControlPanel })
            panel.gameObject.SetActive(false);
        foreach (GameObject panel in new GameObject[] { controls.editLoadoutPanel, controls.strucPanel, controls.terraformPanel,
            controls.techPanel, controls.telepadDeployerObject, controls.addStructuresPanel, controls.setMissionDataPanel,
            controls.generalSettingsPanel, controls.infoPanel, controls.editStrucButton, controls.editTerraformButton })
            panel.SetActive(false);
        GameObject menu = controls.menuPanel;
        menu.SetActive(false);
        MenuManager manager = menu.AddComponent<MenuManager>();
        GraphicsMenuManager graphics = SettingsPanels(manager, menu.transform);
        // Its tabs (it opens on save/load); UI scale and lean apply to the game's canvases and build panel.
        LabelledButton("SaveLoadButton", menu.transform, "Save/Load", manager.SaveLoadPanelShow);
        LabelledButton("GraphicsButton", menu.transform, "Graphics", manager.GraphicsPanelShow);
        LabelledButton("SoundButton", menu.transform, "Sound", manager.SoundPanelShow);
        LabelledButton("MiscButton", menu.transform, "Misc", manager.MiscPanelShow);
        LabelledButton("ControlsButton", menu.transform, "Controls", manager.ControlsPanelShow);
        graphics.onUIScaleChanged = new GraphicsMenuManager.OnValueChanged();
        graphics.onUIScaleChanged.AddListener(gs.OnUIScaleChanged);
        graphics.onUILeanChanged = new GraphicsMenuManager.OnLeanValueChanged();
        graphics.onUILeanChanged.AddListener(gs.OnUILeanChanged);
        LabelledButton("MenuButton", controls.transform, "Menu", controls.MenuButtonClicked);   // opens and closes it
        ShipButtons(controls.shipControlPanel, controls);
        UpgradeRows(controls.techPanel, gs.techUpgradeButtonManager);
        StructurePanels(controls, ui);

        BuildPanel build = Place(gs.buildPanel, "BuildPanel", ui, true).GetComponent<BuildPanel>();
        build.buildSlotPrefab = Swap(build.buildSlotPrefab, Asset("Prefabs/InventoryBuildSlot"));
        build.buildSlotButtonPrefab = Swap(build.buildSlotButtonPrefab, Asset("Prefabs/BuildShipButton"));
        build.dragDropToggle.onValueChanged.AddListener(build.OnDragDropChanged);

        // The object pools, each with its Poolable prefab.
        GameObject pools = new GameObject("Pools");
        foreach (FieldInfo f in typeof(GameSpace).GetFields(BindingFlags.Instance | BindingFlags.Public))
            if (f.FieldType == typeof(ObjectPool))
            {
                ObjectPool pool = (ObjectPool)f.GetValue(gs);
                Place(pool, f.Name, pools.transform, true);
                pool.prefab = Asset("Prefabs/Pool/" + PoolClass(f.Name));
            }

    }

    // The ship control panel's module buttons: each an Image with a StatusText (shown while ships are selected),
    // a click steps its module's mode; destroy destroys the selected ships, as the Destroy key does.
    static void ShipButtons(ShipControlPanel panel, GameControls controls)
    {
        GameObject[] buttons = { panel.destroyButton, panel.latheButton, panel.cannonsButton, panel.lasersButton,
            panel.missilesButton, panel.particleBeamsButton, panel.portsButton, panel.tanksButton, panel.cargoButton, panel.dischargeButton,
            panel.shieldsButton, panel.particleGrabbersButton, panel.fightersButton, panel.mk7Button, panel.hullRepairButton };
        UnityEngine.Events.UnityAction[] clicks = { controls.DestroySelectedShips, panel.LatheClicked, panel.CannonsClicked, panel.LasersClicked,
            panel.MissilesClicked, panel.ParticleBeamsClicked, panel.PortsClicked, panel.TanksClicked, panel.CargoClicked, panel.DischargeClicked,
            panel.ShieldsClicked, panel.ParticleGrabbersClicked, panel.FightersClicked, panel.MK7Clicked, panel.HullRepairClicked };
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].AddComponent<Image>();
            Label("StatusText", buttons[i].transform, "");
            OnClick(buttons[i], clicks[i]);
        }
        OnClick(panel.ampGemButton, panel.AmpGemClicked);
    }

    // The tech panel (opened by the HUD's tech button) holds the UpgradePanel, one UpgradeBar a row, and the
    // TechCanvasOld (its phasic text) that a row's return goes through.
    static void UpgradeRows(GameObject techPanel, TechUpgradesButtonManager techButton)
    {
        techPanel.AddComponent<UpgradePanel>();
        techPanel.AddComponent<TechCanvasOld>().descriptionPanel.SetActive(false);
        for (int i = 0; i < (int)UpgradeType.LAST; i++)
        {
            UpgradeBar bar = Ui(((UpgradeType)i).ToString(), techPanel.transform).AddComponent<UpgradeBar>();
            bar.upgradeType = (UpgradeType)i;
            bar.buyButton.onClick.AddListener(bar.OnBuyClicked);
            bar.returnButton.onClick.AddListener(bar.OnReturnClicked);
        }
        OnClick(techButton.gameObject, delegate { techPanel.SetActive(!techPanel.activeSelf); });
    }

    // The structure panels under GameControls (each shown while its unit is selected) with their upgrade
    // slots, toggles and emitter control; the tech canvas, a button a tech opening the tech's help.
    static void StructurePanels(GameControls controls, Transform ui)
    {
        EnergyMineControlPanel mine = controls.energyMineControlPanel;
        mine.energyMineUpgradeSlots = new EnergyMineUpgradeSlot[12];   // an energy mine's most upgrades
        for (int i = 0; i < mine.energyMineUpgradeSlots.Length; i++)
        {
            mine.energyMineUpgradeSlots[i] = Ui("UpgradeSlot" + i, mine.transform).AddComponent<EnergyMineUpgradeSlot>();
            mine.energyMineUpgradeSlots[i].deleteButton.SetActive(false);   // shown under the pointer
            int slot = i;
            OnClick(mine.energyMineUpgradeSlots[i].deleteButton, delegate { mine.DeleteButtonClicked(slot); });
        }
        LabelledButton("RangeButton", mine.transform, "RANGE", mine.RangeButtonClicked);
        LabelledButton("AmpButton", mine.transform, "AMP", mine.AmpButtonClicked);
        LabelledButton("PhalanxButton", mine.transform, "PHALANX", mine.PhalanxButtonClicked);
        OnClick(mine.ampGemButton, mine.AmpGemClicked);
        OnClick(controls.landEnergyMineControlPanel.ampGemButton, controls.landEnergyMineControlPanel.AmpGemClicked);
        OnClick(controls.omniBuildButton, controls.BuildLandOmniClicked);
        LandOmniControlPanel omni = controls.landOmniControlPanel;
        omni.confirmationPanel.SetActive(false);
        LabelledButton("ProceedButton", omni.confirmationPanel.transform, "Proceed", omni.OnProceedClicked);
        LabelledButton("CancelButton", omni.confirmationPanel.transform, "Cancel", omni.OnCancelClicked);
        OnClick(omni.transmuteButton, omni.OnTransmuteClicked);
        omni.latheEmitters.onValueChanged.AddListener(omni.LatheEmittersToggled);
        omni.latheEnergySources.onValueChanged.AddListener(omni.LatheEnergySourcesToggled);
        omni.latheStructures.onValueChanged.AddListener(omni.LatheStructuresToggled);
        omni.latheOther.onValueChanged.AddListener(omni.LatheOtherToggled);
        omni.fireAtParticles.onValueChanged.AddListener(omni.FireAtParticlesToggled);
        omni.fireAtMire.onValueChanged.AddListener(omni.FireAtMireToggled);
        omni.fireAtStruc.onValueChanged.AddListener(omni.FireAtStrucToggled);
        omni.mireEnabled.onValueChanged.AddListener(omni.MireEnabledToggled);
        LandHarvesterControlPanel harvester = controls.landHarvesterControlPanel;
        harvester.level2Toggle.onValueChanged.AddListener(harvester.Level2Toggled);
        harvester.level3Toggle.onValueChanged.AddListener(harvester.Level3Toggled);
        harvester.level4Toggle.onValueChanged.AddListener(harvester.Level4Toggled);
        harvester.level5Toggle.onValueChanged.AddListener(harvester.Level5Toggled);
        controls.ampGemFactoryControlPanel.unitEnabled.onValueChanged.AddListener(controls.ampGemFactoryControlPanel.UnitEnabledToggled);
        EmitterControlPanel emitter = controls.emitterControlPanel;
        emitter.emitterControl.transform.SetParent(emitter.emitterControlGO.transform, false);   // shown while the emitter is controllable
        emitter.emitterControl.dropdown = Host(emitter.emitterControl.dropdown, emitter.emitterControl.gameObject);
        emitter.emitterControl.SetOptions(Enum.GetNames(typeof(EmitterController.FIRE_MODE)));
        emitter.emitterControl.dropdown.onValueChanged.AddListener(delegate { emitter.ControlChanged(); });

        TechCanvas tech = Ui("TechCanvas", ui).AddComponent<TechCanvas>();
        tech.techItems = new TechItem2[Enum.GetValues(typeof(TechType)).Length];
        for (int i = 0; i < tech.techItems.Length; i++)
        {
            tech.techItems[i] = Ui(((TechType)i).ToString(), tech.transform).AddComponent<TechItem2>();
            tech.techItems[i].techType = (TechType)i;
            tech.techItems[i].techCanvas = Host(tech.techItems[i].techCanvas, tech.gameObject);
            OnClick(tech.techItems[i].gameObject, tech.techItems[i].OnClick);
        }
        foreach (FieldInfo f in typeof(TechCanvas).GetFields())
            if (f.Name.StartsWith("help"))
            {
                GameObject help = (GameObject)f.GetValue(tech);
                help.SetActive(false);
                OnClick(help, delegate { help.SetActive(false); });   // a click closes it
            }
    }

    // The opening panel's loadout editor, shown with it: the ship of a build slot chosen there is edited
    // in it, and applied or dropped in its confirm panel when another is chosen.
    static void OpeningLoadout(OpeningPanel opening)
    {
        GameObject loadout = Ui("EditLoadoutPanel", opening.transform);
        opening.elop = Host(opening.elop, loadout);
        UnityEngine.Object.DestroyImmediate(opening.elop.shipBrowserPanel.gameObject);   // no ship browser here
        opening.elop.openingPanel = Host(opening.elop.openingPanel, opening.gameObject);
        LoadoutParts(opening.elop, loadout);
    }

    // The editor's panes under EditorPanel (shown in edit mode): the map's scripts; the settings of the selected
    // unit (GameControls.editorPanes, in EDITOR_PANES order: the pane of the unit's kind shows); and the panels
    // GameControls holds, opened by the editor's buttons (structures, units to add, space settings, custom images).
    static void EditorPanes(GameControls controls, Transform editorPanel)
    {
        ScriptEditorPaneManager scripts = Ui("ScriptEditorPane", editorPanel).AddComponent<ScriptEditorPaneManager>();
        scripts.scriptListEntryPrefab = Swap(scripts.scriptListEntryPrefab, Asset("Prefabs/ScriptListEntry"));
        scripts.confirmDeletePanel.SetActive(false);
        LabelledButton("CreateButton", scripts.transform, "Create", scripts.CreateScriptButtonClicked);   // a script named in createScriptInputField
        LabelledButton("CompileButton", scripts.transform, "Compile", scripts.CompileScriptsClicked);
        LabelledButton("YesButton", scripts.confirmDeletePanel.transform, "Yes", scripts.DeleteConfirmedClicked);
        LabelledButton("NoButton", scripts.confirmDeletePanel.transform, "No", delegate { scripts.confirmDeletePanel.SetActive(false); });

        Type[] editors = { typeof(CommonUnitEditor), typeof(EmitterEditor), typeof(EnergySourceEditor), typeof(LandEnergySourceEditor),
            typeof(ShipSpawnerEditor), typeof(DoppelSpawnerEditor), typeof(StunnerSpawnerEditor), typeof(MireSpawnerEditor),
            typeof(AmpGemEditor), typeof(AmpGemFactoryEditor), typeof(InfoPickupEditor), typeof(ShipPickupEditor) };
        controls.editorPanes = new GameObject[editors.Length];
        for (int i = 0; i < editors.Length; i++)
        {
            controls.editorPanes[i] = Ui(editors[i].Name, editorPanel);
            controls.editorPanes[i].SetActive(false);   // each reads the game's selection when shown
            Component pane = controls.editorPanes[i].AddComponent(editors[i]);
            MethodInfo apply = editors[i].GetMethod("Apply");
            LabelledButton("ApplyButton", pane.transform, "Apply", delegate { apply.Invoke(pane, null); });
        }
        CommonUnitEditor unitEditor = controls.editorPanes[0].GetComponent<CommonUnitEditor>();
        unitEditor.scriptListOnUnitItemPrefab = Swap(unitEditor.scriptListOnUnitItemPrefab, Asset("Prefabs/ScriptListOnUnitItem"));
        unitEditor.varListItemPrefab = Swap(unitEditor.varListItemPrefab, Asset("Prefabs/VarListEntry"));
        LabelledButton("AddButton", unitEditor.transform, "Add", unitEditor.AddButtonClicked);   // the script chosen in scriptsDropdown
        LabelledButton("ResetVarsButton", unitEditor.transform, "Reset", unitEditor.ResetVarsClicked);
        unitEditor.imageDropdown.options.Add(new Dropdown.OptionData("NONE"));
        unitEditor.imageDropdown.options.Add(new Dropdown.OptionData("DEFAULT"));
        unitEditor.imageLayerName.options.Add(new Dropdown.OptionData("Default"));
        // The dropdowns' options in the order the editors read them (particle type FREE, TRIANGLE, SQUARE; the
        // emitter's pattern by ENEMYPATTERN value; spawned ship types and behaviours by name).
        EmitterEditor emitter = controls.editorPanes[1].GetComponent<EmitterEditor>();
        foreach (string o in "FREE TRIANGLE SQUARE".Split(' '))
            emitter.particleType.options.Add(new Dropdown.OptionData(o));
        foreach (string o in "SINGLE CHAIN BOX CENTI BAR WHEEL".Split(' '))
            emitter.particleShape.options.Add(new Dropdown.OptionData(o));
        emitter.particleShape.onValueChanged.AddListener(emitter.ShapeSelected);   // which bond and shape fields can be edited
        ShipSpawnerEditor ship = controls.editorPanes[4].GetComponent<ShipSpawnerEditor>();
        DoppelSpawnerEditor doppel = controls.editorPanes[5].GetComponent<DoppelSpawnerEditor>();
        foreach (Dropdown d in new Dropdown[] { ship.shipType, doppel.shipType })
            foreach (string o in ("CUSTOM MIRROR RANDOM RAND_MED RAND_SMALL " + string.Join(" ", ShipBrowserPanel.shipNames)).Split(' '))
                d.options.Add(new Dropdown.OptionData(o));
        foreach (Dropdown d in new Dropdown[] { ship.shipBehavior, doppel.shipBehavior })
            foreach (string o in Enum.GetNames(typeof(ShipBehaviors.BEHAVIOR)))
                d.options.Add(new Dropdown.OptionData(o));
        ship.shipType.onValueChanged.AddListener(ship.ShipTypeChanged);
        doppel.shipType.onValueChanged.AddListener(doppel.ShipTypeChanged);
        ship.chooseDesignButton.onClick.AddListener(ship.ChooseDesign);
        doppel.chooseDesignButton.onClick.AddListener(doppel.ChooseDesign);
        ShipPickupEditor pickup = controls.editorPanes[11].GetComponent<ShipPickupEditor>();
        LabelledButton("SetShipButton", pickup.transform, "Set ship", pickup.SetShipClicked);
        EnergySourceEditor source = controls.editorPanes[2].GetComponent<EnergySourceEditor>();
        LabelledButton("AddEnergyMineButton", source.transform, "Add mine", delegate { source.OnAddEnergyMine(false); });
        LabelledButton("AddEnemyEnergyMineButton", source.transform, "Add enemy mine", delegate { source.OnAddEnergyMine(true); });
        LabelledButton("RemoveEnergyMineButton", source.transform, "Remove mine", source.OnRemoveEnergyMine);

        // The structure brush (the edit-structure button opens it): each button marks its choice with an Outline.
        StrucPanel struc = controls.strucPanel.AddComponent<StrucPanel>();
        Button[] directions = { struc.rightToggle, struc.topRightToggle, struc.topToggle, struc.topLeftToggle, struc.leftToggle,
            struc.bottomLeftToggle, struc.bottomToggle, struc.bottomRightToggle, struc.centerToggle };   // CDirection order
        for (int i = 0; i < directions.Length; i++)
        {
            int dir = i;
            directions[i].gameObject.AddComponent<Outline>();
            directions[i].onClick.AddListener(delegate { struc.SetDirection(dir); });
        }
        struc.strucButton.gameObject.AddComponent<Outline>();
        struc.armorButton.gameObject.AddComponent<Outline>();
        struc.strucButton.onClick.AddListener(struc.StrucButtonClicked);
        struc.armorButton.onClick.AddListener(struc.ArmorButtonClicked);
        OnClick(controls.editStrucButton, delegate { controls.strucPanel.SetActive(!controls.strucPanel.activeSelf); });

        // The units to add, a button each (a ghost follows the mouse until a click places it).
        AddStructuresPanel add = controls.addStructuresPanel.AddComponent<AddStructuresPanel>();
        add.gameControls = Host(add.gameControls, controls.gameObject);
        foreach (string unit in new string[] { "CommonUnit", "Emitter", "EnergySource", "LandEnergySource", "ShipSpawner", "DoppelSpawner",
            "StunnerSpawner", "MireSpawner", "AmpGem", "AmpGemFactory", "InfoPickup", "ShipPickup" })
            LabelledButton(unit + "Button", add.transform, unit, delegate { controls.BuildUnitClicked(unit); });
        LabelledButton("CloseButton", add.transform, "Close", add.OnCloseClicked);
        SpaceSettingsPanel space = controls.generalSettingsPanel.AddComponent<SpaceSettingsPanel>();
        space.blueSpeedPercent.onEndEdit.AddListener(space.BlueSpeedPercentEdit);
        space.redSpeedPercent.onEndEdit.AddListener(space.RedSpeedPercentEdit);
        space.blueDurability.onEndEdit.AddListener(space.BlueDurabilityEdit);
        space.redDurability.onEndEdit.AddListener(space.RedDurabilityEdit);
        space.blueDecayToggle.onValueChanged.AddListener(space.BlueCanDecayToggle);
        space.redDecayToggle.onValueChanged.AddListener(space.RedCanDecayToggle);

        // The map's custom images: a box for each of the 326 images, in six groups that its group buttons switch.
        GameObject imagesGo = Ui("CustomImagesPanel", editorPanel.parent);
        imagesGo.SetActive(false);
        CustomImagesPanel images = imagesGo.AddComponent<CustomImagesPanel>();
        images.customImageBoxPrefab = Swap(images.customImageBoxPrefab, Asset("Prefabs/CustomImageBox"));
        images.customImageBoxContainers = new Transform[6];
        images.imageGroupButtons = new Button[6];
        for (int i = 0; i < 6; i++)
        {
            int group = i;
            images.customImageBoxContainers[i] = Ui("Group" + i, imagesGo.transform).transform;
            images.imageGroupButtons[i] = Ui("GroupButton" + i, imagesGo.transform, typeof(Button)).GetComponent<Button>();
            Ui("SelectedImage", images.imageGroupButtons[i].transform, typeof(Image));
            images.imageGroupButtons[i].onClick.AddListener(delegate { images.imageGroup = group; });
        }
        images.imageGroup = 0;
        LabelledButton("CloseButton", imagesGo.transform, "Close", images.OnCloseClicked);

        foreach (GameObject panel in new GameObject[] { controls.addStructuresPanel, controls.generalSettingsPanel, imagesGo })
            LabelledButton(panel.name + "Button", editorPanel, panel.name, delegate { panel.SetActive(!panel.activeSelf); });
    }

    // The mission's title and description (GameControls.setMissionDataPanel) and its conversations, each
    // opened by a button of the editor panel; a field's end of edit applies it.
    static void MissionDataPanels(GameControls controls, Transform ui, Transform editorPanel)
    {
        GameObject dataGo = Place(controls.setMissionDataPanel, "SetMissionDataPanel", ui, false);
        MetadataPanel metadata = dataGo.AddComponent<MetadataPanel>();
        metadata.gameControls = Host(metadata.gameControls, controls.gameObject);
        metadata.titleInputField.onEndEdit.AddListener(metadata.OnTitleApplied);
        metadata.descInputField.onEndEdit.AddListener(metadata.OnDescApplied);
        LabelledButton("CloseButton", dataGo.transform, "Close", metadata.OnCloseClicked);
        LabelledButton("MissionDataButton", editorPanel, "Title", delegate { dataGo.SetActive(true); });

        GameObject convGo = Ui("EditConversationsPanel", ui);
        convGo.SetActive(false);
        EditConversationsPanel conv = convGo.AddComponent<EditConversationsPanel>();
        conv.gameControls = Host(conv.gameControls, controls.gameObject);
        conv.ConversationPageEditPanelPrefab = Swap(conv.ConversationPageEditPanelPrefab, Asset("Prefabs/ConversationPageEditPanel"));
        conv.chosenConversation.onValueChanged.AddListener(conv.OnChosenConversationChanged);
        conv.missionStartEnabledToggle.onValueChanged.AddListener(conv.OnMissionStartChanged);
        conv.missionEndEnabledToggle.onValueChanged.AddListener(conv.OnMissionEndChanged);
        LabelledButton("CreateButton", convGo.transform, "Create", conv.OnCreateClicked);   // a conversation named in createTextField
        LabelledButton("DeleteButton", convGo.transform, "Delete", conv.OnDeleteClicked);
        LabelledButton("AddPageButton", convGo.transform, "Add page", conv.OnAddPageClicked);
        LabelledButton("CloseButton", convGo.transform, "Close", conv.OnCloseClicked);
        LabelledButton("ConversationsButton", editorPanel, "Conversations", delegate { convGo.SetActive(true); });
    }

    // The mission editor's ship browser (opened by a button of the editor panel) with GameControls'
    // EditLoadoutPanel: a ship chosen in it joins the mission's build inventory.
    static void MapEditorShipBrowser(GameControls controls, Transform ui, Transform editorPanel)
    {
        GameObject go = Ui("ShipBrowserPanel", ui);
        go.SetActive(false);
        ShipBrowserPanel browser = go.AddComponent<ShipBrowserPanel>();
        browser.mode = ShipBrowserPanel.MODE.MAPEDITOR;
        browser.shipEntryPrefab = Swap(browser.shipEntryPrefab, Asset("Prefabs/ShipEntry"));
        browser.buildShipContainerPrefab = Swap(browser.buildShipContainerPrefab, Asset("Prefabs/BuildShipContainer"));
        Place(browser.modalPanel, "ShipBrowserModalPanel", go.transform, false);
        browser.gameControls = Host(browser.gameControls, controls.gameObject);
        ShipLoadout(browser, Place(controls.editLoadoutPanel, "EditLoadoutPanel", go.transform, false));
        LabelledButton("ShipsButton", editorPanel, "Ships", delegate
        {
            go.SetActive(true);
            controls.editLoadoutPanel.SetActive(true);   // shown with the browser, as the main menu's ship editor; it edits the first build button
        });
    }

    // One page of a conversation in the editor: its speaker, its line and its buttons.
    static GameObject BuildConversationPageEditPanel()
    {
        GameObject go = Ui("ConversationPageEditPanel", null);
        ConversationPageEditPanel page = go.AddComponent<ConversationPageEditPanel>();
        foreach (string name in ConversationPanel.characterNames)
            page.characterDropdown.options.Add(new Dropdown.OptionData(name));
        page.characterDropdown.onValueChanged.AddListener(page.OnCharacterChanged);
        page.message.onEndEdit.AddListener(page.OnMessageChanged);
        page.deleteButton.onClick.AddListener(page.OnDeleteClicked);
        page.moveUpButton.onClick.AddListener(page.OnMoveUpClicked);
        page.moveDownButton.onClick.AddListener(page.OnMoveDownClicked);
        page.addButton.onClick.AddListener(page.OnAddClicked);
        return go;
    }

    // The achievements and stats keeper (the first one made stays for the whole run).
    static void AchievementsObject()
    {
        Achievements achievements = Ui("Achievements", null).AddComponent<Achievements>();
        // Each achievement's colour icon (earned) and greyscale one (not yet earned).
        string[] names = Enum.GetNames(typeof(Achievements.Achievement));
        achievements.achievementSprites = Array.ConvertAll(names, name => NewSprite(name));
        achievements.achievementBWSprites = Array.ConvertAll(names, name => NewSprite(name + "_BW"));
        foreach (Component blank in new Component[] { achievements.popupTitle, achievements.popupDesc })
            if (blank != null)
                blank.transform.SetParent(achievements.transform, false);
    }

    // A singleton drawn as one mesh, moved out from under GameSpace to a root of its own.
    static GameObject Layer(Component blank, string name)
    {
        GameObject go = Place(blank, name, null, true);
        if (go.GetComponent<MeshFilter>() == null)
            go.AddComponent<MeshFilter>();
        if (go.GetComponent<MeshRenderer>() == null)
            go.AddComponent<MeshRenderer>();
        return go;
    }
}
