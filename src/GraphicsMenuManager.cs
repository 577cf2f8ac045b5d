/*
 * Loads graphics options from GameSettings into the menu's toggles, sliders and combo boxes
 * whenever the panel is enabled, and writes them back in ApplySettings. Applying saves the
 * settings and stores the chosen monitor in PlayerPrefs. It changes the screen resolution only
 * when the resolution differs from the current one or the monitor changed. The UI scale and lean
 * sliders save immediately on change and pass the new value on through their UnityEvents.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

using UnityEngine;

public class GraphicsMenuManager : MonoBehaviour {

    public Toggle windowToggle;
    public Toggle fullScreenToggle;
    public ComboBox windowResloutionComboBox;
    public ComboBox fullScreenResloutionComboBox;

    public Toggle lightingToggle;
    public Toggle trailsToggle;
    public Toggle smallExplosionsToggle;

    public Toggle particleRenderingDiscreteToggle;
    public Toggle particleRenderingCreepifyToggle;

    public Toggle particleColoringVelocityToggle;
    public Toggle particleColoringHealthToggle;

    public ComboBox monitorComboBox;

    public Slider uiscaleSlider;
    public Slider uileanSlider;

    /// <summary>
    /// Raised with the value just saved to GameSettings, if a listener object is assigned.
    /// </summary>
    public OnValueChanged onUIScaleChanged;
    public OnLeanValueChanged onUILeanChanged;

    public void OnEnable() {
        SetWindowResolutionsInControls();
        SetMonitorControls();
        lightingToggle.isOn = GameSettings.pointLights;
        trailsToggle.isOn = GameSettings.trails;
        smallExplosionsToggle.isOn = GameSettings.smallExplosions;
        // Inverse of UIScaleChange: a scale of 1.0 gives slider position 5, and position 5 maps
        // back to 0.5 + 0.1 * 5 = 1.0.
        uiscaleSlider.value = Mathf.RoundToInt((GameSettings.uiscale - 0.5f) / 0.1f);
        // Lean is stored negated relative to the slider, matching UILeanChange.
        uileanSlider.value = -GameSettings.uilean;
        particleRenderingDiscreteToggle.isOn = !GameSettings.creepified;
        particleRenderingCreepifyToggle.isOn = GameSettings.creepified;

        particleColoringVelocityToggle.isOn = !GameSettings.healthColoring;
        particleColoringHealthToggle.isOn = GameSettings.healthColoring;
    }
	
    void Start() {
        fullScreenToggle.isOn = GameSettings.fullScreen;
    }

    /// <summary>
    /// Item 0 is always Default, and display i appears as item i + 1 only when more than one
    /// display exists. A stored displayNumber beyond the list falls back to Default.
    /// </summary>
    void SetMonitorControls() {
        Display[] displays = Display.displays;
        List<string> items = new List<string>();
         items.Add("Default");
        if (displays.Length > 1) {
           
            for (int i=0; i<displays.Length; i++) {
                items.Add((i+1) + " : [" + displays[i].renderingWidth + "x" + displays[i].renderingHeight + "]");
            }
        } 
        monitorComboBox.SetItems(items.ToArray());

        int monitor = GameSettings.displayNumber;
        if (monitor < items.Count) {
            monitorComboBox.SetChosenItem(monitor);
        } else {
            monitorComboBox.SetChosenItem(0);
        }
    }

    void SetWindowResolutionsInControls() {
        Resolution[] resolutions = Screen.resolutions;
        List<string> items = new List<string>();
        foreach (var res in resolutions) {
            // Resolutions under 800x600 are skipped, matching the minimum that ApplySettings
            // enforces.
            if (res.width < 800 || res.height < 600) {
                continue;
            }
            items.Add(res.width + "x" + res.height);
        }
        
        fullScreenResloutionComboBox.SetItems(items.ToArray());
        
        string resolution = GameSettings.fullScreenRes;
        // With no saved full-screen resolution, 1024x768 is requested; whether it is found depends
        // on the filtered list.
        if (resolution == string.Empty || resolution == null) {
            resolution = "1024x768"; 
        }
        fullScreenResloutionComboBox.SetChosenItem(resolution);
        
        // The window list shares the filtered sizes but adds Current at index 0. Current is
        // selected by default and means keep the present window size.
        items.Insert(0, "Current");
        windowResloutionComboBox.SetItems(items.ToArray());
        windowResloutionComboBox.SetChosenItem(0);
    }

    public void ApplySettings() {
        GameSettings.pointLights = lightingToggle.isOn;
        GameSettings.trails = trailsToggle.isOn;
        GameSettings.smallExplosions = smallExplosionsToggle.isOn;
        GameSettings.fullScreen = fullScreenToggle.isOn;
        
        string resText;
        if (GameSettings.fullScreen) {
            resText = fullScreenResloutionComboBox.GetChosenItem();
        } else {
            resText = windowResloutionComboBox.GetChosenItem();
        }
       
        int width,height;
        // Other items have the form WIDTHxHEIGHT, so splitting on 'x' gives the two numbers; for
        // example, 1280x720 gives 1280 and 720.
        if (resText == "Current") {
            width = Screen.width;
            height = Screen.height;
        } else {
            string[] resParts = resText.Split('x');
            width = int.Parse(resParts[0]);
            height = int.Parse(resParts[1]);
        }
      
        if (width < 800) { width = 800; }
        if (height < 600) { height = 600; }

        // Looking up the chosen label gives its index, which equals displayNumber: 0 for Default,
        // i + 1 for display i. A missing item gives -1, which is treated as Default.
        int monitor = monitorComboBox.FindItem(monitorComboBox.GetChosenItem());
        if (monitor < 0) {
            monitor = 0;
        }
      
        // A monitor change forces SetResolution even when size and mode are unchanged.
        bool monitorChanged = false;
        if (GameSettings.displayNumber != monitor) {
            monitorChanged = true;
        }
        GameSettings.displayNumber = monitor;
   
        GameSettings.windowWidth = width;
        GameSettings.windowHeight = height;

        GameSettings.creepified = particleRenderingCreepifyToggle.isOn;
        GameSettings.healthColoring = particleColoringHealthToggle.isOn;
        
        GameSettings.Write();

        // PlayerPrefs holds a zero-based display index, so Default and the first listed display
        // both become 0.
        if (GameSettings.displayNumber > 0) {
            PlayerPrefs.SetInt("UnitySelectMonitor", GameSettings.displayNumber-1);
        } else {
            PlayerPrefs.SetInt("UnitySelectMonitor", 0);
        }

        SetFullScreen(GameSettings.fullScreen, GameSettings.windowWidth, GameSettings.windowHeight, monitorChanged);

        // Resetting the window list to Current keeps the next apply from resizing again unless the
        // user picks a size.
        windowResloutionComboBox.SetChosenItem(0);        
    }

    /// <summary>
    /// Calls Screen.SetResolution only when width, height or full-screen mode differ from the
    /// current screen, or when forceUpdate is set.
    /// </summary>
    public void SetFullScreen(bool fullScreen, int w, int h, bool forceUpdate = false) {
        if (fullScreen) {
            if (Screen.width != w || Screen.height != h || !Screen.fullScreen || forceUpdate) {
                Screen.SetResolution(w, h, true);
            }
        } else { 
            if (Screen.width != w || Screen.height != h || Screen.fullScreen || forceUpdate) {
                Screen.SetResolution(w, h, false);
            }
        }
    }

    public void UIScaleChange(float val) {
        float value = 0.5f + 0.1f * val;

        GameSettings.uiscale = value;
        GameSettings.Write();
        if (onUIScaleChanged != null) {
            onUIScaleChanged.Invoke(value);
        }
    }

    /// <summary>
    /// The slider value is negated before storing, and listeners receive the stored value.
    /// </summary>
    public void UILeanChange(float val) {
        GameSettings.uilean = -val;
        GameSettings.Write();
        if (onUILeanChanged != null) {
            onUILeanChanged.Invoke(-val);
        }
    }


    /// <summary>
    /// These concrete serializable subclasses let the float events be set up in the Inspector.
    /// </summary>
    [System.Serializable]
    public class OnValueChanged : UnityEvent<float> { }
    [System.Serializable]
    public class OnLeanValueChanged : UnityEvent<float> { }
}
