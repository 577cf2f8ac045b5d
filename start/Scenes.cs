// The scenes and prefabs the engine would load from its asset files: builders that create the game's
// real classes, name the objects the code finds, and wire what the jobs use beyond the blanks that the
// stand-in's Inspector fills in (see README.md; stubs/UnityEngine/Inspector.cs). One part per scene:
// Scenes.MainMenu.cs, Scenes.Game.cs.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    public static void Register()
    {
        SceneManager.RegisterScene("MainMenuLoadingScreen", BuildMainMenuLoadingScreen);
        SceneManager.RegisterScene("MainMenu", BuildMainMenu);
        SceneManager.RegisterScene(LoadingScreen.LOADING_SCENE, BuildLoadingScreen);
        SceneManager.RegisterScene(LoadingScreen.GAME_SCENE, BuildGame);
        SceneManager.RegisterScene("Codex", BuildCodex);
        SceneManager.RegisterScene("Epilogue", BuildEpilogue);

        // Prefabs the code loads by name.
        Resources.RegisterPrefab("CreditsPanel", BuildCreditsPanel);
        Resources.RegisterPrefab("ResourceBar", BuildResourceBar);

        // Prefabs that scene fields point at (the asset files of the scenes), held the same way.
        Resources.RegisterPrefab("Prefabs/AudioController", delegate { return new GameObject("AudioController", typeof(AudioController)); });
        RegisterMainMenuPrefabs();
        RegisterGamePrefabs();
    }

    // ---- helpers ----

    // A UI object (RectTransform) under parent.
    static GameObject Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        GameObject go = Ui(name, parent);
        foreach (Type t in components)
            go.AddComponent(t);
        return go;
    }

    // A blank the Inspector filled (a child named after its field) moved to its place in the scene.
    static GameObject Place(GameObject blank, string name, Transform parent, bool active)
    {
        blank.name = name;
        blank.transform.SetParent(parent, false);
        blank.SetActive(active);
        return blank;
    }

    static GameObject Place(Component blank, string name, Transform parent, bool active)
    {
        return Place(blank.gameObject, name, parent, active);
    }

    // The component a field points at, put on host instead of the blank's own child.
    static T Host<T>(T blank, GameObject host) where T : Component
    {
        if (blank != null && blank.gameObject != host)
            UnityEngine.Object.DestroyImmediate(blank.gameObject);
        T c = host.GetComponent<T>();
        return c != null ? c : host.AddComponent<T>();
    }

    // A field's blank GameObject replaced by the real one (a prefab asset or a scene object).
    static GameObject Swap(GameObject blank, GameObject real)
    {
        if (blank != null && blank != real)
            UnityEngine.Object.DestroyImmediate(blank);
        return real;
    }

    // An object with a Text showing text.
    static Text Label(string name, Transform parent, string text)
    {
        Text t = Ui(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    // go made a button (or its own Button) that calls action when clicked.
    static Button OnClick(GameObject go, UnityAction action)
    {
        Button button = go.GetComponent<Button>();
        if (button == null)
            button = go.AddComponent<Button>();
        button.onClick.AddListener(action);
        return button;
    }

    // A button under parent labelled text, calling action when clicked.
    static Button LabelledButton(string name, Transform parent, string text, UnityAction action)
    {
        return OnClick(Label(name, parent, text).gameObject, action);
    }

    static Canvas NewCanvas(string name)
    {
        GameObject go = Ui(name, null);
        go.AddComponent<CanvasScaler>();
        return go.AddComponent<Canvas>();
    }

    // The main camera: tagged, orthographic (the 2D views).
    static Camera MainCamera(string name)
    {
        GameObject go = new GameObject(name);
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        go.transform.position = new Vector3(0f, 0f, -10f);
        return cam;
    }

    static GameObject Asset(string name)
    {
        return (GameObject)Resources.Load(name);
    }

    static Sprite NewSprite(string name)
    {
        Sprite s = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    // ---- MainMenuLoadingScreen: shows "Jumping..." while the main menu loads ----

    static void BuildMainMenuLoadingScreen()
    {
        MainCamera("Main Camera");
        Canvas canvas = NewCanvas("Canvas");
        MainMenuLoadingScreen screen = canvas.gameObject.AddComponent<MainMenuLoadingScreen>();
        Place(screen.text, "LoadingText", canvas.transform, true);
    }

    // ---- LoadingScreen: the way into a mission ----

    static void BuildLoadingScreen()
    {
        MainCamera("Main Camera");
        Canvas canvas = NewCanvas("Canvas");
        LoadingScreen screen = canvas.gameObject.AddComponent<LoadingScreen>();
        Place(screen.text, "LoadingText", canvas.transform, true);
    }

    // ---- Codex and Epilogue: story pages with prev/next/engage ----

    static void BuildCodex()
    {
        MainCamera("Main Camera");
        Canvas canvas = NewCanvas("Canvas");
        GameObject panelGo = Ui("CodexPanel", canvas.transform);
        CodexConvPanel panel = panelGo.AddComponent<CodexConvPanel>();
        panel.audioControllerRef = Swap(panel.audioControllerRef, Asset("Prefabs/AudioController"));
        Place(panel.codex, "CodexText", panelGo.transform, true);
        OnClick(Place(panel.prevButton, "PrevButton", panelGo.transform, true), panel.OnPrevClicked);
        OnClick(Place(panel.nextButton, "NextButton", panelGo.transform, true), panel.OnNextClicked);
        OnClick(Place(panel.engageButton, "EngageButton", panelGo.transform, true), panel.OnEngageClicked);
        panel.panels = Pages(panelGo.transform, 3);
    }

    static void BuildEpilogue()
    {
        MainCamera("Main Camera");
        Canvas canvas = NewCanvas("Canvas");
        GameObject panelGo = Ui("EpiloguePanel", canvas.transform);
        EpilogueConvPanel panel = panelGo.AddComponent<EpilogueConvPanel>();
        panel.audioControllerRef = Swap(panel.audioControllerRef, Asset("Prefabs/AudioController"));
        OnClick(Place(panel.prevButton, "PrevButton", panelGo.transform, true), panel.OnPrevClicked);
        OnClick(Place(panel.nextButton, "NextButton", panelGo.transform, true), panel.OnNextClicked);
        OnClick(Place(panel.engageButton, "EngageButton", panelGo.transform, true), panel.OnEngageClicked);
        panel.panels = Pages(panelGo.transform, 3);
    }

    static GameObject[] Pages(Transform parent, int count)
    {
        GameObject[] pages = new GameObject[count];
        for (int i = 0; i < count; i++)
            pages[i] = Ui("Page" + i, parent);
        return pages;
    }

    // ---- prefabs loaded by name ----

    // The credits: a picture show and a spinner of name cards; Close calls MainMenu.ShowCredits(false).
    static GameObject BuildCreditsPanel()
    {
        GameObject root = Ui("CreditsPanel", null);
        CreditsPanel panel = root.AddComponent<CreditsPanel>();
        panel.images = new Sprite[] { NewSprite("Credits0"), NewSprite("Credits1"), NewSprite("Credits2") };
        Place(panel.background0, "Background0", root.transform, true);
        Place(panel.background1, "Background1", root.transform, true);
        OnClick(Place(panel.buttonText, "AutoButtonText", root.transform, true), panel.ToggleCarousel);   // shows or hides the carousel
        LabelledButton("CloseButton", root.transform, "Close", panel.OnCloseClicked);
        Place(panel.carousel, "Carousel", root.transform, true);
        // Right steps on the way auto-advance does (DecrementSlot), left steps back; the toggle starts on, as autoAdvance does.
        OnClick(Place(panel.leftButton, "LeftButton", root.transform, true), panel.spinner.IncrementSlot);
        OnClick(Place(panel.rightButton, "RightButton", root.transform, true), panel.spinner.DecrementSlot);
        Toggle auto = Place(panel.autoToggle, "AutoToggle", root.transform, true).AddComponent<Toggle>();
        auto.isOn = true;
        auto.onValueChanged.AddListener(panel.OnAutoAdvanceChange);
        StoryPanelSpinner spinner = Place(panel.spinner, "Spinner", panel.carousel.transform, true).GetComponent<StoryPanelSpinner>();
        spinner.spinnerCase = StoryPanelSpinner.SPINNER_CASE.CREDITS;
        spinner.emptyPanelPrefab = Swap(spinner.emptyPanelPrefab, Asset("Prefabs/EmptyPanel"));
        spinner.panels = new RectTransform[] {
            (RectTransform)Label("Credits0", spinner.transform, "Credits").transform,
            (RectTransform)Label("Credits1", spinner.transform, "Thanks").transform,
            (RectTransform)Label("Credits2", spinner.transform, "Music").transform,
            (RectTransform)Label("Credits3", spinner.transform, "Testers").transform };   // 4 or more: with 3, N / 2 - 1 = 0 stops every step
        return root;
    }

    // The bar over a unit (health, energy): a mesh drawn by ResourceBar.
    static GameObject BuildResourceBar()
    {
        GameObject go = new GameObject("ResourceBar", typeof(MeshFilter), typeof(MeshRenderer));
        go.AddComponent<ResourceBar>();
        return go;
    }
}
