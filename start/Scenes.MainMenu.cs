// The MainMenu scene: the object "MainMenu" with MainMenu, its canvases and the screens its Show* handlers open.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // Rows, cards and panels the menu's screens instantiate.
    static void RegisterMainMenuPrefabs()
    {
        UiPrefab("EmptyPanel");
        Resources.RegisterPrefab("Prefabs/LoadGamePanel", delegate
        {
            LoadGamePanel panel = Ui("LoadGamePanel", null).AddComponent<LoadGamePanel>();
            LoadPanel(panel);
            return panel.gameObject;
        });
        Resources.RegisterPrefab("Prefabs/SaveGameEntry", delegate
        {
            // The row's background shows its selection; a click selects it (or copies its name), a double click loads it.
            SaveGameEntry entry = Ui("SaveGameEntry", null, typeof(Image), typeof(SaveGameEntry)).GetComponent<SaveGameEntry>();
            OnClick(entry.gameObject, entry.OnClick);
            return entry.gameObject;
        });
        // A Simulacrum history or online row: a click selects it in its panel.
        Resources.RegisterPrefab("Prefabs/SimulacrumHistoryRow", delegate
        {
            SimulacrumHistoryRow row = Ui("SimulacrumHistoryRow", null, typeof(SimulacrumHistoryRow)).GetComponent<SimulacrumHistoryRow>();
            OnClick(row.gameObject, row.OnClick);
            return row.gameObject;
        });
        Resources.RegisterPrefab("Prefabs/SimulacrumOnlineCacheRow", delegate
        {
            SimulacrumOnlineCacheRow row = Ui("SimulacrumOnlineCacheRow", null, typeof(SimulacrumOnlineCacheRow)).GetComponent<SimulacrumOnlineCacheRow>();
            OnClick(row.gameObject, row.OnClick);
            return row.gameObject;
        });
        Resources.RegisterPrefab("Prefabs/EditorListEntry", delegate
        {
            EditorListEntry entry = Ui("EditorListEntry", null).AddComponent<EditorListEntry>();   // a map: Edit opens it, Delete asks first
            LabelledButton("EditButton", entry.transform, "Edit", entry.EditButtonClicked);
            LabelledButton("DeleteButton", entry.transform, "Delete", entry.DeleteButtonClicked);
            return entry.gameObject;
        });
        Resources.RegisterPrefab("Prefabs/ShipEntry", delegate
        {
            GameObject go = Ui("ShipEntry", null, typeof(BuildShipItem), typeof(ShipEntry));
            ShipEntry entry = go.GetComponent<ShipEntry>();
            entry.bsi = Host(entry.bsi, go);   // the row's own ship, the one a click on it hands over
            OnClick(go, entry.OnClick);
            OnClick(entry.deleteButton, entry.OnDeleteClicked);
            return go;
        });
        UiPrefab("BuildShipContainer", typeof(BuildShipContainer));
        UiPrefab("InventoryModule", typeof(InventoryModule));
        UiPrefab("HullSectionImage", typeof(HullSectionImage));
        Resources.RegisterPrefab("Prefabs/CNRow", delegate
        {
            CNRow row = Ui("CNRow", null, typeof(CNRow)).GetComponent<CNRow>();
            row.editButton.onClick.AddListener(row.OnEdit);   // shown when the server allows editing
            return row.gameObject;
        });
        UiPrefab("StatRow", typeof(StatRow));
        UiPrefab("AchievementRow", typeof(AchievementRow));
        UiPrefab("ScoreRow", typeof(Image), typeof(ScoreRow));   // the row's Image takes its colour
        // An Exchange box: its colour is its Image; its favourite toggle calls OnFavChanged.
        Resources.RegisterPrefab("Prefabs/GridMissionHeapBox", delegate
        {
            GridMissionHeapBox box = Ui("GridMissionHeapBox", null, typeof(Image), typeof(GridMissionHeapBox)).GetComponent<GridMissionHeapBox>();
            box.favToggle.onValueChanged.AddListener(box.OnFavChanged);
            LabelledButton("DetailsButton", box.transform, "Details", box.OnDetailsClicked);
            LabelledButton("TimesButton", box.transform, "Times", box.OnTimesClicked);
            LabelledButton("ForumButton", box.transform, "Forum", box.OnForumClicked);   // the stand-in's OpenURL only logs the address
            return box.gameObject;
        });
        UiPrefab("ExchangeSpinnerPanel", typeof(ExchangeSpinnerPanel));
        UiPrefab("ComboBoxItem", typeof(ComboBoxItem));
        // A card of the Simulacrum carousel: its box opens the card's own detail, times and report panels.
        Resources.RegisterPrefab("Prefabs/CarouselSimulacrumPanel", delegate
        {
            CarouselSimulacrumPanel card = Ui("CarouselSimulacrumPanel", null, typeof(CarouselSimulacrumPanel)).GetComponent<CarouselSimulacrumPanel>();
            MissionSimulacrumBox box = card.mainPanel;
            box.detailsPanel = Host(box.detailsPanel, card.detailsPanel.gameObject);
            box.timesPanel = Host(box.timesPanel, card.timesPanel.gameObject);
            box.reportPanel = Host(box.reportPanel, card.reportPanel.gameObject);
            box.favToggle.onValueChanged.AddListener(box.OnFavChanged);
            LabelledButton("DetailsButton", box.transform, "Details", box.OnDetailsClicked);
            LabelledButton("TimesButton", box.transform, "Times", box.OnTimesClicked);
            MissionSimulacrumDetailPanel detail = card.detailsPanel;
            detail.hiddenToggle.onValueChanged.AddListener(detail.OnHideMapChanged);
            InnerLoadPanel(detail.loadGamePanel);
            OnClick(detail.loadSavedMissionButton, detail.OnLoadSavedMissionClicked);
            OnClick(detail.reportButton, box.OnReportClicked);   // opens the report panel, whose Report sends it
            LabelledButton("PlayButton", detail.transform, "Play", detail.OnPlayClicked);
            LabelledButton("PlayButton", card.timesPanel.transform, "Play", card.timesPanel.OnPlayClicked);
            LabelledButton("ReportButton", card.reportPanel.transform, "Report", card.reportPanel.OnReportClicked);
            // The card's panels close with their own Hide.
            LabelledButton("CloseButton", detail.transform, "Close", detail.Hide);
            LabelledButton("CloseButton", card.timesPanel.transform, "Close", card.timesPanel.Hide);
            LabelledButton("CloseButton", card.reportPanel.transform, "Close", card.reportPanel.Hide);
            ScoreRows(card.timesPanel.scoreTable);
            foreach (GameObject part in new GameObject[] { card.detailsPanel.gameObject, card.timesPanel.gameObject, card.reportPanel.gameObject })
                part.SetActive(false);
            return card.gameObject;
        });
        // A carousel slot of the Exchange: its box shows a map; the box's details, times and report panels are the slot's own.
        Resources.RegisterPrefab("Prefabs/CarouselExchangePanel", delegate
        {
            CarouselExchangePanel panel = Ui("CarouselExchangePanel", null).AddComponent<CarouselExchangePanel>();
            MissionHeapBox box = panel.mainPanel;
            box.gameObject.AddComponent<Image>();
            box.favToggle.onValueChanged.AddListener(box.OnFavChanged);
            box.cep = Host(box.cep, panel.gameObject);
            box.detailsPanel = Host(box.detailsPanel, panel.detailsPanel.gameObject);
            box.timesPanel = Host(box.timesPanel, panel.timesPanel.gameObject);
            box.reportPanel = Host(box.reportPanel, panel.reportPanel.gameObject);
            MissionHeapDetailPanel detail = panel.detailsPanel;
            detail.hiddenToggle.onValueChanged.AddListener(detail.OnHideMapChanged);
            detail.ratingWidget.onRatingChange.AddListener(detail.OnRatingChange);
            InnerLoadPanel(detail.loadGamePanel);
            OnClick(panel.detailsButtonBackground.gameObject, box.OnDetailsClicked);
            OnClick(detail.downloadButton, detail.OnDownladClicked);
            OnClick(detail.playButton, detail.OnPlayClicked);
            OnClick(detail.loadSavedMissionButton, detail.OnLoadSavedMissionClicked);
            OnClick(detail.reportButton, box.OnReportClicked);
            RateButtons(detail.ratingWidget);
            LabelledButton("TimesButton", box.transform, "Times", box.OnTimesClicked);
            LabelledButton("ForumButton", box.transform, "Forum", box.OnForumClicked);
            LabelledButton("DownloadButton", panel.timesPanel.transform, "Download", panel.timesPanel.OnDownladClicked);
            LabelledButton("PlayButton", panel.timesPanel.transform, "Play", panel.timesPanel.OnPlayClicked);
            LabelledButton("ReportButton", panel.reportPanel.transform, "Report", panel.reportPanel.OnReportClicked);
            // The slot's panels close with their own Hide.
            LabelledButton("CloseButton", detail.transform, "Close", detail.Hide);
            LabelledButton("CloseButton", panel.timesPanel.transform, "Close", panel.timesPanel.Hide);
            LabelledButton("CloseButton", panel.reportPanel.transform, "Close", panel.reportPanel.Hide);
            ScoreRows(panel.timesPanel.scoreTable);
            foreach (Component part in new Component[] { detail, panel.timesPanel, panel.reportPanel })
                part.gameObject.SetActive(false);
            return panel.gameObject;
        });
        UiPrefab("FileBrowserPanel", typeof(SkywardRay.FileBrowser.SkywardFileBrowser));
    }

    static void UiPrefab(string name, params Type[] components)
    {
        Resources.RegisterPrefab("Prefabs/" + name, delegate
        {
            GameObject go = Ui(name, null, components);
            return go;
        });
    }

    static void BuildMainMenu()
    {
        Camera cam = MainCamera("Main Camera");
        // Key entry before MainMenu: its Awake shows the menu, which MainMenu.OnEnable hides when it reopens a screen after a mission.
        KeyEntryManager key = Ui("KeyEntryPanel", null).AddComponent<KeyEntryManager>();
        GameObject root = Ui("MainMenu", null);     // a RectTransform, so the screens its fields point at get one too
        MainMenu mm = root.AddComponent<MainMenu>();

        mm.camera = Host(mm.camera, cam.gameObject);
        Place(mm.perspectiveCamera, "PerspectiveCamera", null, true);
        mm.fileBrowserPanelPrefab = Swap(mm.fileBrowserPanelPrefab, Asset("Prefabs/FileBrowserPanel"));
        mm.audioControllerRef = Swap(mm.audioControllerRef, Asset("Prefabs/AudioController"));
        mm.creditsPanelPrefab = Swap(mm.creditsPanelPrefab, Asset("CreditsPanel"));
        mm.demoLockCoverImage = NewSprite("DemoLockCover");
        AchievementsObject();

        // The canvases: the flat menu, its background, and the perspective one the spinners turn in.
        Transform canvas = Canvas(Place(mm.canvas, "Canvas", null, true));
        Transform background = Canvas(Place(mm.backgroundCanvas, "BackgroundCanvas", null, true));
        Transform perspective = Canvas(Place(mm.perspectiveCanvas, "PerspectiveCanvas", null, true));
        Transform overlay = Canvas(Place(mm.perspectiveOverlayCanvas, "PerspectiveOverlayCanvas", null, true));
        mm.canvases = new Canvas[] {
            canvas.GetComponent<Canvas>(), background.GetComponent<Canvas>(),
            perspective.GetComponent<Canvas>(), overlay.GetComponent<Canvas>() };
        Ui("Background", background, typeof(Image));

        // The main menu: its buttons, the section cards, version and demo sign.
        GameObject main = Place(mm.mainMenuGameObject, "MainMenuPanel", canvas, true);
        Place(mm.versionText, "VersionText", main.transform, true);
        Place(mm.demoSign, "DemoSign", main.transform, true);
        GameObject buttons = Ui("MenuButtons", main.transform);
        MainMenuButtonPanel buttonPanel = buttons.AddComponent<MainMenuButtonPanel>();
        OnClick(Place(buttonPanel.loadFromFileButton, "LoadFromFileButton", buttons.transform, true), mm.LoadMissionClicked);
        Place(buttonPanel.citgButton, "CitgButton", buttons.transform, true).AddComponent<Button>();
        string[] names = { "Missions", "Inception", "Simulacrum", "Exchange", "ShipEditor", "MissionEditor", "Settings", "Achievements", "CorporateName", "Credits", "HowTo", "Quit" };
        UnityAction[] shows = { delegate { mm.ShowMissions(true); }, delegate { mm.ShowInception(true); }, delegate { mm.ShowMissionMaker(true); },
            delegate { mm.ShowMissionHeap(true); }, delegate { mm.ShowShipEditor(true); }, delegate { mm.ShowEditor(true); }, delegate { mm.ShowSettings(true); },
            delegate { mm.ShowAchievements(true); }, delegate { mm.ShowCorporateName(true); }, delegate { mm.ShowCredits(true); }, delegate { mm.ShowHowTo(true); }, mm.QuitGame };
        for (int i = 0; i < names.Length; i++)
            LabelledButton(names[i] + "Button", buttons.transform, names[i], shows[i]);
        // The section cards turn on a spinner; each shows its movie and its lock.
        GameObject sections = Ui("Sections", main.transform);
        StoryPanelSpinner sectionSpinner = sections.AddComponent<StoryPanelSpinner>();
        sectionSpinner.spinnerCase = StoryPanelSpinner.SPINNER_CASE.MAIN;
        sectionSpinner.cam = Host(sectionSpinner.cam, mm.perspectiveCamera.gameObject);
        sectionSpinner.emptyPanelPrefab = Swap(sectionSpinner.emptyPanelPrefab, Asset("Prefabs/EmptyPanel"));
        string[] categories = { "STORY", "INCEPTION", "SIMULACRUM", "EXCHANGE", "SHIPEDITOR", "MISSIONEDITOR" };
        RectTransform[] slots = new RectTransform[categories.Length];
        for (int i = 0; i < categories.Length; i++)
        {
            GameObject slot = Ui("Panel" + i, sections.transform);
            slots[i] = (RectTransform)slot.transform;
            MainMenuPanel card = Ui(categories[i], slot.transform).AddComponent<MainMenuPanel>();
            card.category = categories[i];
            Place(card.lockPanel, "LockPanel", card.transform, false);
            OnClick(Place(card.enterButton, "EnterButton", card.transform, true), shows[i]);   // as the menu button of its category
            RawImage cardMovie = Ui("Movie", card.transform).AddComponent<RawImage>();
            cardMovie.texture = new MovieTexture();
            cardMovie.gameObject.AddComponent<MouseOverMoviePlayer>();
        }
        sectionSpinner.panels = slots;
        GameObject logo = Ui("LogoPanel", main.transform);
        LogoPanel logoPanel = logo.AddComponent<LogoPanel>();
        Place(logoPanel.bone0, "Bone0", logo.transform, true);
        Place(logoPanel.bone1, "Bone1", logo.transform, true);
        // The corporation ad: one corporation from the game's server (the stand-in, PROGRAM_SERVER).
        AdPanel ad = Ui("AdPanel", main.transform).AddComponent<AdPanel>();
        ad.logo.texture = new Texture2D(32, 32);
        ad.defaultLogo = new Texture2D(32, 32);

        // Key entry and licence: KeyEntryManager.Awake shows the menu and hides itself.
        GameObject keyEntry = key.gameObject;
        keyEntry.transform.SetParent(canvas, false);
        Place(key.errorGO, "ErrorText", keyEntry.transform, false).AddComponent<Text>().text = "Invalid key.";
        Place(key.keyEntryInputField, "KeyInputField", keyEntry.transform, true);
        key.keyEntryInputField.onEndEdit.AddListener(delegate { key.OnKeyEntered(); });
        Place(key.preview, "Preview", keyEntry.transform, true);
        key.menuButtons = Swap(key.menuButtons, buttons);
        key.mainMenu = Swap(key.mainMenu, main);
        Eula eula = Ui("EulaPanel", keyEntry.transform).AddComponent<Eula>();
        Place(eula.licenseText, "LicenseText", eula.transform, true);
        LabelledButton("AcceptButton", eula.transform, "Accept", key.OnEulaAccepted);
        LabelledButton("HomepageButton", keyEntry.transform, "Homepage", mm.VisitHomepage);
        key.eula = Swap(key.eula, eula.gameObject);
        LabelledButton("BackButton", keyEntry.transform, "Back", key.ValidateKey);   // hides it, the menu shown
        // A menu button shows the key entry (and the licence) again; Awake, which hid it, runs only once.
        LabelledButton("EnterKeyButton", main.transform, "Enter key", delegate { keyEntry.SetActive(true); });

        BuildSettingsMenu(mm, canvas);
        BuildStoryScreens(mm, perspective);
        BuildMissionMaker(mm, canvas);
        BuildMissionHeap(mm, canvas, perspective);
        BuildEditorScreens(mm, canvas);
        BuildShipEditorScreen(mm, canvas);

        GameObject achievements = Place(mm.achievementsGameObject, "AchievementsPanel", canvas, false);
        MissionAchievementsPanel map = achievements.AddComponent<MissionAchievementsPanel>();
        map.statItemPrefab = Swap(map.statItemPrefab, Asset("Prefabs/StatRow"));
        map.achievementItemPrefab = Swap(map.achievementItemPrefab, Asset("Prefabs/AchievementRow"));
        LabelledButton("BackButton", achievements.transform, "Back", delegate { mm.ShowAchievements(false); });

        GameObject corporate = Place(mm.corporateNameGameObject, "CorporateNamePanel", canvas, false);
        CNPanel cn = corporate.AddComponent<CNPanel>();
        cn.mainMenu = Host(cn.mainMenu, root);
        cn.cnrowPrefab = Swap(cn.cnrowPrefab, Asset("Prefabs/CNRow"));
        cn.defaultCorpIcon = new Texture2D(32, 32);
        Place(cn.editorPanel, "CNEditor", corporate.transform, false);
        cn.editorPanel.mainCamera = cam;
        // The logo painter: a 32 x 32 logo, its notices and uploads go through this CNPanel.
        cn.editorPanel.corpLogo.texture = new Texture2D(32, 32);
        cn.editorPanel.cnpanel = Host(cn.editorPanel.cnpanel, corporate);
        cn.editorPanel.colorPicker.onValueChanged.AddListener(cn.editorPanel.OnColorSelected);
        // The paint, background and grid swatches open the picker on their colour.
        OnClick(cn.editorPanel.paintColorImage.gameObject, cn.editorPanel.OnPaintColorClicked);
        OnClick(cn.editorPanel.backgroundColorImage.gameObject, cn.editorPanel.OnBackgroundColorClicked);
        OnClick(cn.editorPanel.gridColorImage.gameObject, cn.editorPanel.OnGridColorClicked);
        LabelledButton("LoadButton", cn.editorPanel.transform, "Load", cn.editorPanel.OnLoad);   // a PNG through the file browser
        LabelledButton("UploadButton", cn.editorPanel.transform, "Upload", cn.editorPanel.OnUpload);
        LabelledButton("PickButton", cn.editorPanel.transform, "Pick", cn.editorPanel.OnColorPicker);   // the next press on the logo takes its colour
        LabelledButton("CloseButton", cn.editorPanel.transform, "Close", delegate { cn.editorPanel.gameObject.SetActive(false); });   // leaves the logo unsent
        Place(cn.notifyPanel, "NotifyPanel", corporate.transform, false);
        LabelledButton("OkButton", cn.notifyPanel.transform, "OK", cn.notifyPanel.OkClicked);
        Place(cn.coverPanel, "CoverPanel", corporate.transform, false);
        LabelledButton("EnterButton", corporate.transform, "Enter", cn.OnEnterKey);   // the key in keyInputField
        LabelledButton("BackButton", corporate.transform, "Back", delegate { mm.ShowCorporateName(false); });
        CNViewerPanel viewer = Ui("CNViewerPanel", corporate.transform).AddComponent<CNViewerPanel>();
        LabelledButton("RefreshButton", viewer.transform, "Refresh", viewer.Refresh);
        CNRandRow[] randRows = new CNRandRow[10];
        for (int i = 0; i < randRows.Length; i++)
            randRows[i] = Ui("CNRandRow" + i, viewer.rowsGameObject.transform).AddComponent<CNRandRow>();
        viewer.rows = randRows;

        Place(mm.creditsGameObject, "CreditsPanelHolder", overlay, false);
        GameObject howTo = Place(mm.howToGameObject, "HowToPanel", canvas, false);
        RawImage movie = Ui("Movie", howTo.transform).AddComponent<RawImage>();
        movie.texture = new MovieTexture();
        movie.gameObject.AddComponent<MouseOverMoviePlayer>();
        LabelledButton("BackButton", howTo.transform, "Back", delegate { mm.ShowHowTo(false); });
    }

    static Transform Canvas(GameObject go)
    {
        if (go.GetComponent<CanvasScaler>() == null)
            go.AddComponent<CanvasScaler>();
        if (go.GetComponent<Canvas>() == null)
            go.AddComponent<Canvas>();
        return go.transform;
    }

    // Settings: MenuManager switches its graphics, sound, misc, controls and save/load panels.
    static void BuildSettingsMenu(MainMenu mm, Transform canvas)
    {
        GameObject menu = Place(mm.menuGameObject, "Menu", canvas, false);
        MenuManager manager = Host(mm.menuManager, menu);
        mm.menuManager = manager;
        OnClick(Place(mm.graphicsMenuButton, "GraphicsButton", menu.transform, true), manager.GraphicsPanelShow);
        OnClick(Place(mm.soundMenuButton, "SoundButton", menu.transform, true), manager.SoundPanelShow);
        OnClick(Place(mm.miscMenuButton, "MiscButton", menu.transform, true), manager.MiscPanelShow);
        LabelledButton("ControlsButton", menu.transform, "Controls", manager.ControlsPanelShow);
        LabelledButton("BackButton", menu.transform, "Back", delegate { mm.ShowSettings(false); });

        GraphicsMenuManager graphics = SettingsPanels(manager, menu.transform);
        graphics.onUIScaleChanged = new GraphicsMenuManager.OnValueChanged();
        graphics.onUIScaleChanged.AddListener(mm.OnUIScaleChanged);
    }

    // The panels MenuManager switches (the main menu's settings and the game's menu panel).
    static GraphicsMenuManager SettingsPanels(MenuManager manager, Transform menu)
    {
        GraphicsMenuManager graphics = Place(manager.graphicsPanel, "GraphicsPanel", menu, false).AddComponent<GraphicsMenuManager>();
        // The sliders call their handlers; UI scale steps 0..15 (0.5 to 2.0).
        graphics.uiscaleSlider.maxValue = 15f;
        graphics.uiscaleSlider.wholeNumbers = true;
        graphics.uiscaleSlider.onValueChanged.AddListener(graphics.UIScaleChange);
        graphics.uileanSlider.maxValue = 90f;   // the lean, 0 to 90 degrees (45 by default)
        graphics.uileanSlider.onValueChanged.AddListener(graphics.UILeanChange);
        LabelledButton("ApplyButton", graphics.transform, "Apply", graphics.ApplySettings);   // window, lighting and particle settings
        // Each pair is one choice, as a toggle group makes it: turning one on turns the other off
        // (the window mode starts on; Start turns full screen on from the settings).
        graphics.windowToggle.isOn = true;
        foreach (Toggle[] pair in new Toggle[][] { new Toggle[] { graphics.particleRenderingDiscreteToggle, graphics.particleRenderingCreepifyToggle },
            new Toggle[] { graphics.particleColoringVelocityToggle, graphics.particleColoringHealthToggle }, new Toggle[] { graphics.windowToggle, graphics.fullScreenToggle } })
        {
            pair[0].onValueChanged.AddListener(delegate (bool on) { if (on) pair[1].isOn = false; });
            pair[1].onValueChanged.AddListener(delegate (bool on) { if (on) pair[0].isOn = false; });
        }
        SoundMenuManager sound = Place(manager.soundPanel, "SoundPanel", menu, false).AddComponent<SoundMenuManager>();
        sound.masterVolumeSlider.onValueChanged.AddListener(sound.OnMasterVolumeChange);
        sound.musicVolumeSlider.onValueChanged.AddListener(sound.OnMusicVolumeChange);
        MiscMenuManager misc = Place(manager.miscPanel, "MiscPanel", menu, false).AddComponent<MiscMenuManager>();
        misc.errorText.AddComponent<Text>().text = "The folder does not exist.";
        LabelledButton("ApplyButton", misc.transform, "Apply", misc.OnApply);
        Place(manager.controlsPanel, "ControlsPanel", menu, false);
        EditModePanel editMode = Place(manager.editModePanel, "EditModePanel", menu, false).AddComponent<EditModePanel>();   // saves the edited map
        LabelledButton("SaveButton", editMode.transform, "Save", editMode.SaveClicked);
        LabelledButton("LeaveButton", editMode.transform, "Leave", delegate { GameSpace.instance.LeaveGame(); });
        SaveLoadMenuManager saveLoad = Place(manager.saveLoadPanel, "SaveLoadPanel", menu, false).AddComponent<SaveLoadMenuManager>();
        saveLoad.confirmSavePanel.SetActive(false);     // shown when the name is taken, or by the delete button
        saveLoad.confirmDeletePanel.SetActive(false);
        LabelledButton("DeleteButton", saveLoad.transform, "Delete", delegate { saveLoad.confirmDeletePanel.SetActive(true); });
        LabelledButton("SaveButton", saveLoad.transform, "Save", delegate { saveLoad.SaveGameEntryClicked(false); });
        LabelledButton("LeaveButton", saveLoad.transform, "Leave", saveLoad.LeaveMission);
        LabelledButton("LoadButton", saveLoad.transform, "Load", delegate { saveLoad.LoadGameEntryClicked(false); });
        LabelledButton("RestartButton", saveLoad.transform, "Restart", saveLoad.RestartMission);
        LabelledButton("TimeSortButton", saveLoad.transform, "Time", saveLoad.TimeSortClicked);
        LabelledButton("NameSortButton", saveLoad.transform, "Name", saveLoad.NameSortClicked);
        LabelledButton("YesButton", saveLoad.confirmSavePanel.transform, "Yes", saveLoad.ConfirmSaveClicked);
        LabelledButton("YesButton", saveLoad.confirmDeletePanel.transform, "Yes", saveLoad.ConfirmDeleteClicked);
        LabelledButton("NoButton", saveLoad.confirmSavePanel.transform, "No", delegate { saveLoad.confirmSavePanel.SetActive(false); });
        LabelledButton("NoButton", saveLoad.confirmDeletePanel.transform, "No", delegate { saveLoad.confirmDeletePanel.SetActive(false); });
        saveLoad.saveGameEntryPrefab = Swap(saveLoad.saveGameEntryPrefab, Asset("Prefabs/SaveGameEntry"));
        saveLoad.saveGameInputField.AddComponent<InputField>();
        foreach (ComboBox box in new ComboBox[] { graphics.windowResloutionComboBox, graphics.fullScreenResloutionComboBox, graphics.monitorComboBox })
        {
            box.comboBoxItemPrefab = Swap(box.comboBoxItemPrefab, Asset("Prefabs/ComboBoxItem"));
            box.comboBoxChoice.AddComponent<Text>();   // shows the chosen item
            OnClick(box.comboBoxChoice, box.ToggleItemsList);   // opens or closes the list, which holds the items
            box.itemsPanel.transform.SetParent(box.itemsList.transform, false);
            box.itemsList.SetActive(false);
        }
        graphics.windowResloutionComboBox.sortItems = false;   // "Current" (inserted at 0) stays first, the choice kept when none is made
        return graphics;
    }

    // Story and Inception: a spinner of mission cards each; a card's great-grandparent names its category.
    static void BuildStoryScreens(MainMenu mm, Transform perspective)
    {
        MissionsManager missions = Ui("MissionsManager", perspective).AddComponent<MissionsManager>();

        string[] story = new string[19];
        story[0] = "0Prelude";
        for (int i = 1; i <= 16; i++)
            story[i] = i + "Story";
        story[17] = "Codex";
        story[18] = "Epilogue";
        GameObject storyModal = Place(mm.missionsGameObject, "ModalStoryPanel", perspective, false);
        Spinner(storyModal, StoryPanelSpinner.SPINNER_CASE.STORY, story, missions);
        LabelledButton("BackButton", storyModal.transform, "Back", delegate { mm.ShowMissions(false); });

        string[] inception = new string[8];
        for (int i = 0; i < inception.Length; i++)
            inception[i] = (i + 1) + "Inception";
        GameObject inceptionModal = Place(mm.inceptionGameObject, "ModalInceptionPanel", perspective, false);
        Spinner(inceptionModal, StoryPanelSpinner.SPINNER_CASE.INCEPTION, inception, missions);
        LabelledButton("BackButton", inceptionModal.transform, "Back", delegate { mm.ShowInception(false); });
    }

    static void Spinner(GameObject modal, StoryPanelSpinner.SPINNER_CASE spinnerCase, string[] missionNames, MissionsManager missions)
    {
        GameObject container = Ui("LoadGamePanelContainer", modal.transform);
        container.SetActive(false);
        GameObject spinnerGo = Ui("Spinner", modal.transform);
        StoryPanelSpinner spinner = spinnerGo.AddComponent<StoryPanelSpinner>();
        spinner.spinnerCase = spinnerCase;
        spinner.emptyPanelPrefab = Swap(spinner.emptyPanelPrefab, Asset("Prefabs/EmptyPanel"));
        RectTransform[] panels = new RectTransform[missionNames.Length];
        for (int i = 0; i < missionNames.Length; i++)
        {
            GameObject slot = Ui("Panel" + i, spinnerGo.transform);
            panels[i] = (RectTransform)slot.transform;
            GameObject cardGo = Ui(missionNames[i], slot.transform);
            StoryPanel card = cardGo.AddComponent<StoryPanel>();
            card.missionName = missionNames[i];
            card.missionManager = Host(card.missionManager, missions.gameObject);
            Place(card.titleText, "TitleText", cardGo.transform, true);
            card.titleText.text = missionNames[i];
            OnClick(Place(card.launchButton, "LaunchButton", cardGo.transform, true), card.LaunchMission);
            OnClick(Place(card.loadLastSaveButton, "LoadLastSaveButton", cardGo.transform, false), card.LoadSavedMissionClicked);
            // The lock cover is drawn over the whole card (stretched, a later sibling), so the pointer
            // hits it rather than the launch button under it while it shows (PointerClick.Send).
            Place(card.lockCover, "LockCover", cardGo.transform, false).AddComponent<Image>();
            ((RectTransform)card.lockCover.transform).anchorMin = Vector2.zero;
            ((RectTransform)card.lockCover.transform).anchorMax = Vector2.one;
            card.loadGamePanelPrefab = Swap(card.loadGamePanelPrefab, Asset("Prefabs/LoadGamePanel"));
            card.loadGamePanelContainer = Swap(card.loadGamePanelContainer, container);
        }
        spinner.panels = panels;
        // The arrows give the ring a spin that way (left as the wheel up, IncrementSlot, right as the wheel down).
        LabelledButton("LeftButton", modal.transform, "<", spinner.KickIncrement);
        LabelledButton("RightButton", modal.transform, ">", spinner.KickDecrement);
    }

    // A load panel's rows (a row per save) and its Load, Cancel and sort buttons.
    static void LoadPanel(LoadGamePanel panel)
    {
        panel.rowPrefab = Swap(panel.rowPrefab, Asset("Prefabs/SaveGameEntry"));
        LabelledButton("LoadButton", panel.transform, "Load", panel.LoadSelected);
        LabelledButton("CancelButton", panel.transform, "Cancel", panel.CancelClicked);
        LabelledButton("TimeSortButton", panel.transform, "Time", panel.TimeSortClicked);
        LabelledButton("NameSortButton", panel.transform, "Name", panel.NameSortClicked);
    }

    // A load panel inside a screen (a map's saves): as the prefab's, and its Cancel hides it; it starts hidden.
    static void InnerLoadPanel(LoadGamePanel panel)
    {
        LoadPanel(panel);
        panel.onClosed.AddListener(panel.Hide);
        panel.gameObject.SetActive(false);
    }

    // Cancel on a load panel inside a screen, as a method of the panel (a clone's panel hides itself).
    static void Hide(this LoadGamePanel panel)
    {
        panel.gameObject.SetActive(false);
    }

    // The load panel's Load button: LoadGameClicked with no forced edit, as a method of the panel (a clone's button calls its own panel).
    static void LoadSelected(this LoadGamePanel panel)
    {
        panel.LoadGameClicked();
    }

    // Simulacrum: the map maker with its history and online panels.
    static void BuildMissionMaker(MainMenu mm, Transform canvas)
    {
        GameObject maker = Place(mm.missionMakerGameObject, "MissionMakerPanel", canvas, false);
        MissionMakerManager manager = maker.AddComponent<MissionMakerManager>();
        foreach (string field in new string[] { "landTextureStrip", "previewEnergySourceIcon", "previewEnemyEnergyMineIcon", "previewAmpGemIcon",
            "previewEnergyPodIcon", "previewEmitterIcon", "previewPlayerEmitterIcon", "previewStunnerSpawnerIcon", "previewDoppelSpawnerIcon",
            "previewShipSpawnerIcon", "previewAmpGemFactoryIcon" })
            typeof(MissionMakerManager).GetField(field).SetValue(manager, new Texture2D(16, 16));
        manager.inventoryShip = new Dropdown[24];
        for (int i = 0; i < manager.inventoryShip.Length; i++)
        {
            manager.inventoryShip[i] = Ui("InventoryShip" + i, maker.transform).AddComponent<Dropdown>();
            Options(manager.inventoryShip[i], 16).onValueChanged.AddListener(delegate { manager.RefreshInventory(); });
        }
        manager.previewImage.texture = new Texture2D(16, 16);
        manager.previousButton.onClick.AddListener(manager.PreviousClicked);   // undo; interactable while there is a step back
        LabelledButton("BackButton", maker.transform, "Back", delegate { mm.ShowMissionMaker(false); });
        // The controls: each slider's range, each dropdown's entries, set to the default settings; a change refreshes the map.
        ProceduralMapSettings defaults = new ProceduralMapSettings();
        defaults.Defaults(true);
        foreach (object[] s in new object[][] {
            new object[] { "mapCutoff", 0, 75 }, new object[] { "mapPanX", 0, 255 }, new object[] { "mapPanY", 0, 255 },
            new object[] { "mapScaleX", 25, 126 }, new object[] { "mapScaleY", 25, 126 }, new object[] { "mapAmplitude", 0, 75 },
            new object[] { "energySources", 0, 11 }, new object[] { "energySourceRate", 0, 5 }, new object[] { "energyPods", 0, 11 },
            new object[] { "ampGems", 0, 11 }, new object[] { "playerEmitters", 0, 5 }, new object[] { "playerEmitterRate", 1, 16 },
            new object[] { "ampGemFactory", 0, 15 }, new object[] { "plasma", 0, 20 }, new object[] { "playerLandStruc", 0, 35 },
            new object[] { "enemyEnergySources", 0, 6 }, new object[] { "enemyEnergySourceRate", 1, 4 }, new object[] { "emitters", 0, 11 },
            new object[] { "stunnerSpawners", 0, 5 }, new object[] { "enemyLandStruc", 0, 20 }, new object[] { "doppelSpawners", 0, 5 },
            new object[] { "shipSpawners", 0, 5 } })
        {
            string name = (string)s[0];
            Slider slider = ((SliderInput)typeof(MissionMakerManager).GetField(name).GetValue(manager)).slider;
            slider.wholeNumbers = true;
            slider.maxValue = (int)s[2];
            slider.minValue = (int)s[1];
            slider.value = System.Convert.ToSingle(typeof(ProceduralMapSettings).GetField(name.Replace("Scale", "Multiplier")).GetValue(defaults));
            slider.onValueChanged.AddListener(delegate { manager.Refresh(); });
        }
        foreach (object[] d in new object[][] {
            new object[] { manager.mapSizeDropdown, 5, 2 }, new object[] { manager.playerLoc, 9, defaults.playerLocation }, new object[] { manager.emergent, 6, defaults.emergent },
            new object[] { manager.enemyLoc, 10, defaults.enemyLocation }, new object[] { manager.emitterDifficulty, 4, defaults.emitterDifficulty },
            new object[] { manager.enemyEmergent, 6, defaults.enemyEmergent }, new object[] { manager.doppelType, 19, defaults.doppelType },
            new object[] { manager.doppelDifficulty, 4, defaults.doppelDifficulty }, new object[] { manager.shipType, 19, defaults.shipType },
            new object[] { manager.shipDifficulty, 4, defaults.shipDifficulty }, new object[] { manager.difficulty, 4, 1 } })
        {
            Options((Dropdown)d[0], (int)d[1]).value = System.Convert.ToInt32(d[2]);
            ((Dropdown)d[0]).onValueChanged.AddListener(delegate { manager.Refresh(); });
        }
        manager.enemyMinesBuilt.isOn = defaults.enemyMinesBuilt != 0;
        manager.enemyStruc.isOn = defaults.enemyStruc != 0;
        foreach (Toggle t in new Toggle[] { manager.enemyMinesBuilt, manager.enemyStruc })
            t.onValueChanged.AddListener(delegate { manager.Refresh(); });
        foreach (SeedPanelManager seed in new SeedPanelManager[] { manager.landSeedPanelManager, manager.playerSeedPanelManager, manager.enemySeedPanelManager })
            seed.seedInput.onValueChanged.AddListener(delegate { manager.Refresh(); });

        // The maker opens on its editor tab.
        GameObject editor = Ui("EditorPanel", maker.transform);
        EditorPanel editorPanel = editor.AddComponent<EditorPanel>();
        editorPanel.missionMakerManager = Host(editorPanel.missionMakerManager, maker);
        string[] names = { "Launch", "RandLandSeed", "RandLandAll", "RandPlayerSeed", "RandPlayerAll", "RandEnemySeed", "RandEnemyAll", "RandAllSeeds",
            "RandEverything", "ResetDefault", "CopyToClipboard", "PasteFromClipboard" };
        UnityAction[] actions = { manager.LaunchClicked, manager.RandLandSeedClicked, manager.RandLandAllClicked, manager.RandPlayerSeedClicked,
            manager.RandPlayerAllClicked, manager.RandEnemySeedClicked, manager.RandEnemyAllClicked, manager.RandAllSeedsClicked,
            manager.RandEverythingClicked, manager.ResetDefault, manager.CopyToClipboardClicked, manager.PasteFromClipboardClicked };
        for (int i = 0; i < names.Length; i++)
            LabelledButton(names[i] + "Button", editor.transform, names[i], actions[i]);
        for (int i = 0; i < 5; i++)
        {
            int layout = i;   // the standard ship layouts 0 to 4
            LabelledButton("Layout" + i + "Button", editor.transform, "Layout " + i, delegate { manager.StandardLayoutClicked(layout); });
        }

        GameObject history = Ui("HistoryPanel", maker.transform);
        history.SetActive(false);
        HistoryPanel historyPanel = history.AddComponent<HistoryPanel>();
        historyPanel.missionMakerManager = Host(historyPanel.missionMakerManager, maker);
        historyPanel.historyRowPrefab = Swap(historyPanel.historyRowPrefab, Asset("Prefabs/SimulacrumHistoryRow"));
        ScoreRows(historyPanel.scoreTable);
        InnerLoadPanel(historyPanel.loadGamePanel);
        // The selected row's buttons: the panel shows each when it applies; launch plays the row the maker now holds.
        OnClick(historyPanel.launchButton, manager.LaunchClicked);
        OnClick(historyPanel.loadSavedMissionButton, historyPanel.LoadSaveMissionClicked);
        OnClick(historyPanel.changeNameGO, historyPanel.OnChangeNameClicked);
        OnClick(historyPanel.uploadGO, historyPanel.OnUploadButtonClicked);
        UploadMapManager upload = historyPanel.uploadMapManager;
        LabelledButton("UploadButton", upload.transform, "Upload", upload.OnUploadClicked);
        LabelledButton("CancelButton", upload.transform, "Cancel", upload.OnCancelClicked);

        GameObject online = Ui("OnlinePanel", maker.transform);
        online.SetActive(false);
        OnlinePanel onlinePanel = online.AddComponent<OnlinePanel>();
        onlinePanel.missionMakerManager = Host(onlinePanel.missionMakerManager, maker);
        onlinePanel.onlineCacheRowPrefab = Swap(onlinePanel.onlineCacheRowPrefab, Asset("Prefabs/SimulacrumOnlineCacheRow"));
        ScoreRows(onlinePanel.scoreTable);
        InnerLoadPanel(onlinePanel.loadGamePanel);
        OnClick(onlinePanel.launchButton, manager.LaunchClicked);
        OnClick(onlinePanel.loadSavedMissionButton, onlinePanel.LoadSaveMissionClicked);
        RateButtons(onlinePanel.ratingWidget);
        historyPanel.uploadMapManager.gameObject.SetActive(false);

        // The carousel browser of the shared missions: its filters and sort work on it; the sort toggles are one group.
        GameObject browser = Ui("SimulacrumPanel", maker.transform);
        browser.SetActive(false);
        MissionSimulacrumPanel simulacrum = browser.AddComponent<MissionSimulacrumPanel>();
        simulacrum.missionMakerManager = Host(simulacrum.missionMakerManager, maker);
        simulacrum.carousel.panelPrefab = Swap(simulacrum.carousel.panelPrefab, Asset("Prefabs/CarouselSimulacrumPanel"));
        MissionSimulacrumFilters filters = simulacrum.missionSimulacrumFilters;
        filters.missionSimulacrumPanel = Host(filters.missionSimulacrumPanel, browser);
        LabelledButton("ApplyButton", filters.transform, "Apply", filters.OnApplyFiltersClicked);
        LabelledButton("ClearButton", filters.transform, "Clear", filters.OnClearClicked);
        LabelledButton("RefreshButton", filters.transform, "Refresh", filters.OnRefresh);
        // The carousel's arrows step one card; the wheel turns it too.
        LabelledButton("LeftButton", browser.transform, "<", delegate { simulacrum.carousel.MoveSlot(-1); });
        LabelledButton("RightButton", browser.transform, ">", delegate { simulacrum.carousel.MoveSlot(1); });
        MissionSimulacrumSort sort = simulacrum.missionSimulacrumSort;
        sort.missionSimulacrumPanel = Host(sort.missionSimulacrumPanel, browser);
        SortToggles(new Toggle[] { sort.newestToggle, sort.ratingToggle, sort.playsToggle, sort.medianTimeToggle, sort.sizeToggle, sort.randomToggle }, sort.reverseToggle, sort.ToggleChanged);
        OnClick(sort.randomToggle.gameObject, sort.OnRandomClicked);   // each click reshuffles

        // The maker's tabs (EditorTab, HistoryTab, OnlineTab, SimulacrumTab): turning one on shows its panel and turns the others off.
        GameObject[] tabPanels = { editor, history, online, browser };
        Toggle[] tabs = new Toggle[tabPanels.Length];
        for (int i = 0; i < tabs.Length; i++)
            tabs[i] = Ui(tabPanels[i].name.Replace("Panel", "Tab"), maker.transform).AddComponent<Toggle>();
        tabs[0].isOn = true;
        for (int i = 0; i < tabs.Length; i++)
        {
            int n = i;
            tabs[n].onValueChanged.AddListener(delegate (bool on)
            {
                tabPanels[n].SetActive(on);
                foreach (Toggle other in tabs)
                    if (on && other != tabs[n])
                        other.isOn = false;
            });
        }
    }

    // A dropdown with count entries "0", "1", ...
    static Dropdown Options(Dropdown dropdown, int count)
    {
        for (int i = 0; i < count; i++)
            dropdown.options.Add(new Dropdown.OptionData(i.ToString()));
        return dropdown;
    }

    // A score table's rows and time buttons (the chosen one outlined); its submit fields are on its submit
    // panel, shown only where a finished mission submits its time (a menu's table queries when a map is picked).
    static void ScoreRows(ScoreTable table, bool missionComplete = false)
    {
        table.scoreRowPrefab = Swap(table.scoreRowPrefab, Asset("Prefabs/ScoreRow"));
        table.refreshOnStart = missionComplete;
        table.submitNameInputField.transform.SetParent(table.submitScoreGO.transform, false);
        table.submitGroupInputField.transform.SetParent(table.submitScoreGO.transform, false);
        table.showSubmitScore = missionComplete;
        table.timeButtonAll.AddComponent<Outline>();
        table.timeButtonRecent.AddComponent<Outline>();
        OnClick(table.timeButtonAll, table.OnTimeAll);
        OnClick(table.timeButtonRecent, table.OnTimeRecent);
        LabelledButton("SubmitButton", table.submitScoreGO.transform, "Submit", table.OnSubmitScore);
        table.filterNameInputField.onEndEdit.AddListener(table.FilterNameEnded);
        table.filterGroupInputField.onEndEdit.AddListener(table.FilterGroupEnded);
        // The message (why a submit was refused) shows in its panel, which a click closes.
        table.message.transform.SetParent(table.messagePanelContainer.transform, false);
        table.messagePanelContainer.SetActive(false);
        OnClick(table.messagePanelContainer, table.messagePanelContainer.Hide);
    }

    // A filter field's end of edit, as a method of its table (a clone's field filters its own table).
    static void FilterNameEnded(this ScoreTable table, string text)
    {
        table.OnFilterNameChanged();
    }

    static void FilterGroupEnded(this ScoreTable table, string text)
    {
        table.OnFilterGroupChanged();
    }

    // A click that hides go, as a method of go (a clone's panel hides itself).
    static void Hide(this GameObject go)
    {
        go.SetActive(false);
    }

    // A rating widget's buttons 1 to 10.
    static void RateButtons(RatingWidget widget)
    {
        for (int i = 1; i <= 10; i++)
        {
            Text label = Label("RateButton" + i, widget.transform, i.ToString());
            OnClick(label.gameObject, label.Rate);
        }
    }

    // A rating button rates with the number it shows, as a method of its label (a clone's button rates its own widget).
    static void Rate(this Text label)
    {
        label.GetComponentInParent<RatingWidget>().RateClicked(int.Parse(label.text));
    }

    // The Exchange: carousel (perspective) and grid views of the mission heap.
    static void BuildMissionHeap(MainMenu mm, Transform canvas, Transform perspective)
    {
        // The filters sit on the overlay canvas, which stays on with either screen.
        GameObject exchangeFilters = Place(mm.exchangeFilters, "ExchangeFilters", mm.perspectiveOverlayCanvas.transform, false);
        exchangeFilters.AddComponent<ExchangeFilters>();
        foreach (GameObject screen in new GameObject[] {
            Place(mm.missionHeapGameObject, "MissionHeapPanel", perspective, false),
            Place(mm.gridMissionHeapGameObject, "GridMissionHeapPanel", canvas, false) })
        {
            MissionHeapPanel heap = screen.AddComponent<MissionHeapPanel>();
            // The grid screen has no carousel (its page count comes from the grid's layout).
            if (screen == mm.gridMissionHeapGameObject)
            {
                UnityEngine.Object.DestroyImmediate(heap.carousel.gameObject);
                heap.carousel = null;
            }
            heap.mainMenu = Host(heap.mainMenu, mm.gameObject);
            heap.gridMissionHeapBoxPrefab = Swap(heap.gridMissionHeapBoxPrefab, Asset("Prefabs/GridMissionHeapBox"));
            heap.exchangeSpinnerPanelPrefab = Swap(heap.exchangeSpinnerPanelPrefab, Asset("Prefabs/ExchangeSpinnerPanel"));
            if (heap.carousel != null)
            {
                heap.carousel.panelPrefab = Swap(heap.carousel.panelPrefab, Asset("Prefabs/CarouselExchangePanel"));
                // The carousel's arrows step one slot; the wheel turns it too.
                LabelledButton("LeftButton", screen.transform, "<", delegate { heap.carousel.MoveSlot(-1); });
                LabelledButton("RightButton", screen.transform, ">", delegate { heap.carousel.MoveSlot(1); });
            }
            heap.pannelSpinner.spinnerCase = StoryPanelSpinner.SPINNER_CASE.EXCHANGE;
            heap.pannelSpinner.emptyPanelPrefab = Swap(heap.pannelSpinner.emptyPanelPrefab, Asset("Prefabs/EmptyPanel"));
            // A page of the grid: the panel and its box container hold 4 x 3 boxes.
            ((RectTransform)screen.transform).sizeDelta = new Vector2(1200f, 700f);
            heap.boxContainer.sizeDelta = new Vector2(1180f, 600f);
            GridLayoutGroup cells = heap.boxContainer.gameObject.AddComponent<GridLayoutGroup>();
            cells.cellSize = new Vector2(280f, 190f);
            cells.spacing = new Vector2(10f, 10f);
            // The detail, times and report panels work on this screen's heap; their boxes show a map as the grid's do.
            GridMissionHeapDetailPanel detail = heap.gridMissionHeapDetailPanel;
            detail.missionHeapPanel = Host(detail.missionHeapPanel, screen);
            detail.hiddenToggle.onValueChanged.AddListener(detail.OnHideMapChanged);
            detail.ratingWidget.onRatingChange.AddListener(detail.OnRatingChange);
            InnerLoadPanel(detail.loadGamePanel);
            OnClick(detail.downloadButton, detail.OnDownladClicked);
            OnClick(detail.playButton, detail.OnPlayClicked);
            OnClick(detail.loadSavedMissionButton, detail.OnLoadSavedMissionClicked);
            OnClick(detail.reportButton, detail.OnReportMapClicked);
            LabelledButton("CloseButton", detail.transform, "Close", detail.OnCloseClicked);
            RateButtons(detail.ratingWidget);
            GridMissionHeapTimesPanel times = heap.gridMissionHeapTimesPanel;
            times.missionHeapPanel = Host(times.missionHeapPanel, screen);
            ScoreRows(times.scoreTable);
            LabelledButton("DownloadButton", times.transform, "Download", times.OnDownladClicked);
            LabelledButton("PlayButton", times.transform, "Play", times.OnPlayClicked);
            LabelledButton("CloseButton", times.transform, "Close", times.OnCloseClicked);
            GridMissionHeapReportPanel report = heap.gridMissionHeapReportPanel;
            report.missionHeapPanel = Host(report.missionHeapPanel, screen);
            LabelledButton("ReportButton", report.transform, "Report", report.OnReportClicked);
            LabelledButton("CloseButton", report.transform, "Close", report.OnCloseClicked);
            foreach (GridMissionHeapBox box in new GridMissionHeapBox[] { detail.missionHeapBox, times.missionHeapBox, report.missionHeapBox })
            {
                box.gameObject.AddComponent<Image>();
                box.favToggle.onValueChanged.AddListener(box.OnFavChanged);
            }
            // The page buttons: one page, five, or as far as the list goes.
            int[] steps = { 1, 5, 1000000 };
            Button[] older = { heap.olderMissionsButton, heap.olderJumpMissionsButton, heap.oldestMissionsButton };
            Button[] newer = { heap.newerMissionsButton, heap.newerJumpMissionsButton, heap.newestMissionsButton };
            for (int i = 0; i < steps.Length; i++)
            {
                int step = steps[i];
                older[i].onClick.AddListener(delegate { heap.OnOlderMissionsClick(step); });
                newer[i].onClick.AddListener(delegate { heap.OnNewerMissionsClick(step); });
            }
            LabelledButton("BackButton", screen.transform, "Back", delegate { mm.ShowMissionHeap(false); });
            heap.gridViewerPanel.SetActive(false);
            heap.gridMissionHeapDetailPanel.gameObject.SetActive(false);
            heap.gridMissionHeapTimesPanel.gameObject.SetActive(false);
            heap.gridMissionHeapReportPanel.gameObject.SetActive(false);
        }
        // Each screen switches to the other view.
        LabelledButton("GridButton", mm.missionHeapGameObject.transform, "Grid", mm.ShowHeapGrid);
        LabelledButton("CarouselButton", mm.gridMissionHeapGameObject.transform, "Carousel", mm.ShowHeapCarousel);
        // One set of filters, on the ExchangeFilters object shown with either screen, for both screens.
        MissionHeapFilters filters = exchangeFilters.AddComponent<MissionHeapFilters>();
        filters.missionHeapPanel = Host(filters.missionHeapPanel, mm.missionHeapGameObject);
        filters.gridMissionHeapPanel = Host(filters.gridMissionHeapPanel, mm.gridMissionHeapGameObject);
        LabelledButton("ApplyButton", filters.transform, "Apply", filters.OnApplyFiltersClicked);
        LabelledButton("RefreshButton", filters.transform, "Refresh", filters.OnRefresh);
        LabelledButton("ClearButton", filters.transform, "Clear", filters.OnClearClicked);
        // Each screen's map types and sort apply to whichever of the two screens is open; the sort toggles
        // are one group (turning one on turns the others off), and a change re-sorts.
        foreach (MissionHeapPanel heap in new MissionHeapPanel[] { mm.missionHeapGameObject.GetComponent<MissionHeapPanel>(), mm.gridMissionHeapGameObject.GetComponent<MissionHeapPanel>() })
        {
            heap.missionHeapFilters = Host(heap.missionHeapFilters, exchangeFilters);   // the screen's blank gives way to the shared set
            MissionHeapMapTypes types = heap.missionHeapMapTypes;
            types.missionHeapPanel = Host(types.missionHeapPanel, mm.missionHeapGameObject);
            types.gridMissionHeapPanel = Host(types.gridMissionHeapPanel, mm.gridMissionHeapGameObject);
            types.simToggle.onValueChanged.AddListener(types.OnSimToggle);
            types.customToggle.onValueChanged.AddListener(types.OnCustomToggle);
            MissionHeapSort sort = heap.missionHeapSort;
            sort.missionHeapPanel = Host(sort.missionHeapPanel, mm.missionHeapGameObject);
            sort.gridMissionHeapPanel = Host(sort.gridMissionHeapPanel, mm.gridMissionHeapGameObject);
            SortToggles(new Toggle[] { sort.newestToggle, sort.ratingToggle, sort.playsToggle, sort.medianTimeToggle, sort.sizeToggle, sort.randomToggle }, sort.reverseToggle, sort.ToggleChanged);
            OnClick(sort.randomToggle.gameObject, sort.OnRandomClicked);   // each click reshuffles
        }
    }

    // The sort toggles are one group (turning one on turns the others off); a change, or the reverse toggle, re-sorts.
    static void SortToggles(Toggle[] group, Toggle reverse, UnityEngine.Events.UnityAction changed)
    {
        foreach (Toggle t in group)
        {
            Toggle self = t;
            t.onValueChanged.AddListener(delegate(bool on) { if (on) foreach (Toggle other in group) if (other != self) other.isOn = false; });
            t.onValueChanged.AddListener(delegate { changed(); });
        }
        reverse.onValueChanged.AddListener(delegate { changed(); });
    }

    // The mission editor: the list of maps and the map creation panel.
    static void BuildEditorScreens(MainMenu mm, Transform canvas)
    {
        GameObject editor = Place(mm.editorGameObject, "EditorMenuPanel", canvas, false);
        EditorMenuManager list = editor.AddComponent<EditorMenuManager>();
        list.editorListEntryPrefab = Swap(list.editorListEntryPrefab, Asset("Prefabs/EditorListEntry"));
        Place(list.confirmDeletePanel, "ConfirmDeletePanel", editor.transform, false);
        LabelledButton("YesButton", list.confirmDeletePanel.transform, "Yes", list.DeleteConfirmedClicked);
        LabelledButton("NoButton", list.confirmDeletePanel.transform, "No", list.DeleteCancelledClicked);
        LabelledButton("BackButton", editor.transform, "Back", delegate { mm.ShowEditor(false); });
        CreateMapMenuManager create = Ui("CreateMapPanel", editor.transform).AddComponent<CreateMapMenuManager>();
        create.presetAspectRatio.onValueChanged.AddListener(create.AspectRatioToggled);
        create.presetAspectRatio.isOn = true;   // the size buttons show the preset ratios first
        Text[] sizes = { create.button0Text, create.button1Text, create.button2Text, create.button3Text, create.button4Text, create.button5Text };
        for (int i = 0; i < sizes.Length; i++)
        {
            int n = i;
            OnClick(sizes[i].gameObject, delegate { create.AspectRatioButtonClicked(n); });   // fills in the size
        }
        LabelledButton("CreateButton", create.transform, "Create", create.CreateMapButtonClicked);
    }

    // The ship editor: the ship browser and its child EditLoadoutPanel (found by name).
    static void BuildShipEditorScreen(MainMenu mm, Transform canvas)
    {
        GameObject shipEditor = Place(mm.shipEditorGameObject, "ShipEditorPanel", canvas, false);
        ShipBrowserPanel browser = shipEditor.AddComponent<ShipBrowserPanel>();
        browser.mode = ShipBrowserPanel.MODE.SHIPEDITOR;
        browser.shipEntryPrefab = Swap(browser.shipEntryPrefab, Asset("Prefabs/ShipEntry"));
        browser.buildShipContainerPrefab = Swap(browser.buildShipContainerPrefab, Asset("Prefabs/BuildShipContainer"));
        Place(browser.modalPanel, "ShipBrowserModalPanel", shipEditor.transform, false);
        // No game in the menu: the browser's GameControls stays empty.
        UnityEngine.Object.DestroyImmediate(browser.gameControls.gameObject);
        browser.gameControls = null;

        GameObject loadout = Ui("EditLoadoutPanel", shipEditor.transform);
        loadout.SetActive(false);
        ShipLoadout(browser, loadout);
        OnClick(shipEditor.transform.Find("CloseButton").gameObject, delegate { mm.ShowShipEditor(false); });   // the menu comes back
    }

    // The browser's controls and its EditLoadoutPanel (on loadout): its prefabs, module counts, panels and grid.
    // The browser opens on the stock ships; creating, sorting and paging are the custom ships' controls.
    static void ShipLoadout(ShipBrowserPanel browser, GameObject loadout)
    {
        EditLoadoutPanel elop = Host(browser.elop, loadout);
        browser.elop = elop;
        elop.shipBrowserPanel = Host(elop.shipBrowserPanel, browser.gameObject);
        LabelledButton("StockButton", browser.transform, "Stock", browser.StockClicked);
        LabelledButton("CustomButton", browser.transform, "Custom", browser.CustomClicked);
        LabelledButton("OnlineButton", browser.transform, "Online", browser.OnlineClicked);
        LabelledButton("CloseButton", browser.transform, "Close", browser.OnCloseClicked);
        browser.customControlPanel.SetActive(false);
        LabelledButton("CreateButton", browser.customControlPanel.transform, "Create", browser.CreateShipButtonClicked);
        LabelledButton("TimeSortButton", browser.customControlPanel.transform, "Time", browser.TimeSortClicked);
        LabelledButton("NameSortButton", browser.customControlPanel.transform, "Name", browser.NameSortClicked);
        LabelledButton("DecreasePageButton", browser.pageControls.transform, "<", browser.DecreasePage);
        LabelledButton("IncreasePageButton", browser.pageControls.transform, ">", browser.IncreasePage);
        foreach (System.Reflection.FieldInfo f in typeof(ShipBrowserPanel).GetFields())
            if (f.Name.StartsWith("filter"))   // a size or module filter toggled lists the ships again
                ((Toggle)f.GetValue(browser)).onValueChanged.AddListener(delegate { browser.RefreshShipList(); });
        ShipBrowserModalPanel modal = browser.modalPanel;
        modal.okButton.onClick.AddListener(modal.OnOkCalled);
        modal.yesButton.onClick.AddListener(modal.OnYesCalled);
        modal.noButton.onClick.AddListener(modal.OnNoCalled);
        LoadoutParts(elop, loadout);
    }

    // An EditLoadoutPanel's prefabs, module counts, panels (its confirm panel applies or drops its changes) and grid.
    static void LoadoutParts(EditLoadoutPanel elop, GameObject loadout)
    {
        elop.confirmPanel.elop = elop;
        elop.nameInputField.onEndEdit.AddListener(elop.OnNameEditFinished);
        OnClick(elop.closeButton, elop.CloseClicked);
        OnClick(elop.applyButton, elop.ApplyButtonClicked);
        OnClick(elop.cancelButton, elop.CancelButtonClicked);
        LabelledButton("ApplyButton", elop.confirmPanel.transform, "APPLY", elop.confirmPanel.ApplyClicked);
        LabelledButton("CancelButton", elop.confirmPanel.transform, "CANCEL", elop.confirmPanel.CancelClicked);
        elop.hullEditPanel.elop = Host(elop.hullEditPanel.elop, loadout);
        elop.fileBrowserPanelPrefab = Swap(elop.fileBrowserPanelPrefab, Asset("Prefabs/FileBrowserPanel"));
        elop.inventoryModulePrefab = Swap(elop.inventoryModulePrefab, Asset("Prefabs/InventoryModule"));
        elop.hullSectionImagePrefab = Swap(elop.hullSectionImagePrefab, Asset("Prefabs/HullSectionImage"));
        // Each inventory button takes up a module of its kind (the kinds RefreshInventoryTotals counts on it).
        Button[] inventory = { elop.engineInventoryButton, elop.latheInventoryButton, elop.laserInventoryButton,
            elop.cannonInventoryButton, elop.missileLauncherInventoryButton, elop.particleBeamInventoryButton, elop.dischargeInventoryButton,
            elop.tankInventoryButton, elop.portInventoryButton, elop.cargoDroneInventoryButton, elop.shieldInventoryButton,
            elop.reactorInventoryButton, elop.fighterBaseInventoryButton, elop.particleGrabberInventoryButton, elop.mk7InventoryButton };
        string[] kinds = "ENGINE LATHE PARTICLEBEAM CANNON MISSILELAUNCHER SPACE DISCHARGE TANK PORT CARGODRONE SHIELD REACTOR FIGHTERBASE PARTICLEGRABBER MK7".Split(' ');
        for (int i = 0; i < inventory.Length; i++)
        {
            string kind = kinds[i];
            Label("AmtText", inventory[i].transform, "0");
            inventory[i].onClick.AddListener(delegate { elop.BuildInventoryModuleButtonClicked(kind); });
        }
        LabelledButton("RemoveAllModulesButton", loadout.transform, "Remove all", elop.RemoveAllModulesButtonClicked);
        OnClick(elop.exportPRPLButton, elop.B64ButtonClicked);   // the ship's code to the clipboard
        OnClick(elop.customGraphicsButton, elop.CustomGraphicsButtonClicked);
        foreach (GameObject panel in new GameObject[] { elop.coverPanel, elop.confirmCancelPanel, elop.customGraphicsPanel,
            elop.confirmPanel.gameObject, elop.openingPanel.gameObject })
            panel.SetActive(false);
        CustomGraphicsPanel graphics = elop.customGraphicsPanel.AddComponent<CustomGraphicsPanel>();
        graphics.elop = Host(graphics.elop, loadout);
        graphics.manualBumpMapToggle.onValueChanged.AddListener(graphics.ManualBumpMapToggleChanged);
        graphics.customBumpMapTexturePanel.SetActive(false);   // as its toggle starts off
        LabelledButton("ExportButton", graphics.transform, "Export template", graphics.ExportTemplateButtonClicked);
        LabelledButton("CloseButton", graphics.transform, "Close", graphics.CloseButtonClicked);
        LabelledButton("LoadButton", graphics.customTexturePanel.transform, "Load", graphics.LoadCustomTextureClicked);
        LabelledButton("ClearButton", graphics.customTexturePanel.transform, "Clear", graphics.ClearCustomTextureClicked);
        LabelledButton("LoadButton", graphics.customBumpMapTexturePanel.transform, "Load", graphics.LoadCustomBumpMapClicked);
        LabelledButton("ClearButton", graphics.customBumpMapTexturePanel.transform, "Clear", graphics.ClearCustomBumpMapClicked);
        ShipGrid(elop);
    }

    // The hull and module grid: its canvas draws as an overlay (screen points map onto the grid without a
    // camera), the hull shape buttons show the chosen one by their outline, and a click on the grid lands
    // on the module held under the pointer. The edit button opens the hull's edit subpanel (its size and
    // shift buttons, and Done).
    static void ShipGrid(EditLoadoutPanel elop)
    {
        UnityEngine.Object.DestroyImmediate(elop.renderingCamera.gameObject);
        elop.renderingCamera = null;
        HullEditPanel hull = elop.hullEditPanel;
        GameObject[] shapes = { hull.hullFullButton, hull.hullHalfButton, hull.hullQuarterButton, hull.armorButton };
        string[] shapeNames = { "FULL", "HALF", "QUARTER", "ARMOR" };
        for (int i = 0; i < shapes.Length; i++)
        {
            string shape = shapeNames[i];
            shapes[i].AddComponent<Outline>();
            OnClick(shapes[i], delegate { hull.OnHullButtonClicked(shape); });
        }
        OnClick(hull.editHullButton, delegate { hull.OnEditHullToggle(true); });
        LabelledButton("DoneButton", hull.editSubpanel.transform, "Done", delegate { hull.OnEditHullToggle(false); });
        foreach (string size in new string[] { "INCREASEWIDTH", "DECREASEWIDTH", "INCREASEHEIGHT", "DECREASEHEIGHT" })
            LabelledButton(size, hull.editSubpanel.transform, size, delegate { hull.OnChangeSizeClicked(size); });
        foreach (string shift in new string[] { "LEFT", "RIGHT", "UP", "DOWN" })
            LabelledButton(shift, hull.editSubpanel.transform, shift, delegate { hull.OnShiftHullClicked(shift); });
        hull.editSubpanel.SetActive(false);
        hull.selectedHullPiece.gameObject.SetActive(false);
        hull.selectedHullPiece.elop = Host(hull.selectedHullPiece.elop, elop.gameObject);
        Label("Text", elop.statusText.transform, "");   // why an apply was refused
        elop.statusText.SetActive(false);
        Label("Text", elop.appliedText.transform, "APPLIED");
        elop.appliedText.SetActive(false);
        OnClick(elop.modulePanel, delegate
        {
            if (elop.grabbedInventoryModule != null)
                elop.grabbedInventoryModule.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        });
    }
}
