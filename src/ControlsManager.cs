/*
 * Maps action names to lists of key bindings and holds mouse and scroll settings. Each Read starts
 * from the built-in defaults and then overrides only what the XML file gives and parses. Queries
 * go through Get, which builds the defaults on first use if Read never ran, and test each binding
 * against Unity's Input in list order, so any one binding is enough. GetKeyDownRepeat keeps the
 * frame of each press in pressFrame to turn a held key into repeated presses.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// Key bindings and mouse preferences. Each action name (as InputManager asks for it) maps to one
/// or more bindings; a binding is a key with optional modifiers, written like "Ctrl+S" or "F12".
/// Read loads Controls.xml beside GameSettings.xml, and uses the defaults for anything the file
/// does not give. Unknown action names are never pressed.
/// </summary>
public static class ControlsManager
{
    public enum WheelAction
    {
        Nothing,
        Rotates,
        Zooms,
        ZoomsRotates
    }

    public enum MouseAction
    {
        Nothing,
        Cancels,
        MovesMap
    }

    /// <summary>
    /// These initial values match Defaults, which reassigns them on every Read, so a change to a
    /// default has to be made in both places.
    /// </summary>
    public static WheelAction wheel = WheelAction.ZoomsRotates;
    public static MouseAction rightClick = MouseAction.Cancels;
    public static MouseAction middleClick = MouseAction.MovesMap;
    public static bool dragRotate = true;
    public static float keyboardScroll = 8f;
    public static float bumpScroll = 8f;

    // Frames a repeating key waits after the press, then the frames between repeats.
    const int REPEAT_DELAY = 15;
    /// <summary>
    /// With a delay of 15 and an interval of 3, a key pressed on frame 100 repeats on frames 115,
    /// 118, 121 and so on while held.
    /// </summary>
    const int REPEAT_INTERVAL = 3;

    const string FILE_NAME = "Controls.xml";

    /// <summary>
    /// One key plus the modifiers it requires. An unset modifier is not checked, so extra held
    /// modifiers never block a binding.
    /// </summary>
    class Binding
    {
        public KeyCode key;
        public bool shift, ctrl, alt;

        public bool ModifiersHeld()
        {
            // Either side's key satisfies a modifier. Because only required modifiers are tested,
            // a plain "S" binding also fires while Ctrl+S is pressed.
            if (shift && !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) return false;
            if (ctrl && !(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) return false;
            if (alt && !(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))) return false;
            return true;
        }

        /// <summary>
        /// Parses "Ctrl+Shift+F9" style text; null when the key name is unknown.
        /// </summary>
        public static Binding Parse(string text)
        {
            // Every part but the last is a modifier, and the last is the key name. "Ctrl+Shift+F9"
            // gives ctrl, shift and F9, while "Win+A" returns null at the unknown modifier.
            string[] parts = text.Trim().Split('+');
            Binding b = new Binding();
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string m = parts[i].Trim().ToLower();
                if (m == "shift") b.shift = true;
                else if (m == "ctrl") b.ctrl = true;
                else if (m == "alt") b.alt = true;
                else return null;
            }
            try
            {
                // Enum.Parse here ignores case, so "f12" and "F12" both give KeyCode.F12. An empty
                // or unknown name throws and becomes null.
                b.key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[parts.Length - 1].Trim(), true);
            }
            catch (Exception)
            {
                return null;
            }
            return b;
        }
    }

    /// <summary>
    /// Null until Defaults runs. The keys are the action names from defaultBindings and no others,
    /// since Read only replaces existing keys.
    /// </summary>
    static Dictionary<string, List<Binding>> bindings = null;
    static Dictionary<string, int> pressFrame = new Dictionary<string, int>();

    /// <summary>
    /// Each row is an action name and its comma-separated alternatives, each in Binding.Parse form.
    /// These rows also fix which actions Controls.xml may rebind.
    /// </summary>
    static readonly string[,] defaultBindings = new string[,]
    {
        { "Screenshot", "F12" },
        { "MapScreenshot", "F11" },
        { "ZoomMapIn", "Equals,KeypadPlus,PageUp" },
        { "ZoomMapOut", "Minus,KeypadMinus,PageDown" },
        { "BuildOmni", "O" },
        { "IncreaseSpeed", "Period" },
        { "DecreaseSpeed", "Comma" },
        { "Pause", "Space,P" },
        { "SingleStep", "N" },
        { "Cancel", "Escape" },
        { "Mute", "M" },
        { "Destroy", "Delete,Backspace" },
        { "QuickSave", "F5" },
        { "QuickLoad", "F8" },
        { "MicroRotateShip", "LeftAlt,RightAlt" },
        { "MoveMapRight", "D,RightArrow" },
        { "MoveMapLeft", "A,LeftArrow" },
        { "MoveMapUp", "W,UpArrow" },
        { "MoveMapDown", "S,DownArrow" },
        { "Waypoint", "LeftControl,RightControl" },
        { "MultiSelect", "LeftShift,RightShift" },
        { "SlideShip", "Z" },
        { "FleetMove1", "X" },
        { "FleetMove2", "C" },
        { "RotateShipRight", "E" },
        { "RotateShipLeft", "Q" },
    };

    static List<Binding> ParseList(string text)
    {
        List<Binding> list = new List<Binding>();
        foreach (string part in text.Split(','))
        {
            // Empty parts are skipped, so "F5," is one binding. An empty value becomes an empty
            // list, which leaves the action known but never pressed.
            if (part.Trim() == string.Empty) continue;
            Binding b = Binding.Parse(part);
            if (b == null) return null;   // an unknown key name: the whole value is damaged
            list.Add(b);
        }
        return list;
    }

    static void Defaults()
    {
        wheel = WheelAction.ZoomsRotates;
        rightClick = MouseAction.Cancels;
        middleClick = MouseAction.MovesMap;
        dragRotate = true;
        keyboardScroll = 8f;
        bumpScroll = 8f;
        bindings = new Dictionary<string, List<Binding>>();
        for (int i = 0; i < defaultBindings.GetLength(0); i++)
        {
            bindings[defaultBindings[i, 0]] = ParseList(defaultBindings[i, 1]);
        }
        // Clearing the press frames keeps a repeat in progress from carrying over into a reload.
        pressFrame.Clear();
    }

    static string FilePath()
    {
        return FileManager.GetAppDataDir() + FILE_NAME;
    }

    /// <summary>
    /// Loads the bindings. A missing or damaged file leaves the defaults; a damaged value only
    /// resets that value.
    /// </summary>
    public static void Read()
    {
        Defaults();

        string xmlString;
        try
        {
            xmlString = File.ReadAllText(FilePath());
        }
        catch (Exception)
        {
            return;
        }

        XmlDocument doc = new XmlDocument();
        try
        {
            doc.LoadXml(xmlString);
        }
        catch (Exception)
        {
            Debug.Log("Controls file damaged, using defaults");
            return;
        }

        XmlNode node;
        // Each setting has its own try, so one bad value keeps only that default. Enum.Parse here
        // is case-sensitive, so "zooms" fails while "Zooms" works.
        try { node = doc.SelectSingleNode("/Controls/Wheel"); if (node != null) wheel = (WheelAction)Enum.Parse(typeof(WheelAction), node.InnerText.Trim()); } catch (Exception) { }
        try { node = doc.SelectSingleNode("/Controls/RightClick"); if (node != null) rightClick = (MouseAction)Enum.Parse(typeof(MouseAction), node.InnerText.Trim()); } catch (Exception) { }
        try { node = doc.SelectSingleNode("/Controls/MiddleClick"); if (node != null) middleClick = (MouseAction)Enum.Parse(typeof(MouseAction), node.InnerText.Trim()); } catch (Exception) { }
        try { node = doc.SelectSingleNode("/Controls/DragRotate"); if (node != null) dragRotate = bool.Parse(node.InnerText.Trim()); } catch (Exception) { }
        // The invariant culture makes "8.5" read as 8.5 under every system locale, including those
        // whose default parse expects a comma.
        try { node = doc.SelectSingleNode("/Controls/KeyboardScroll"); if (node != null) keyboardScroll = float.Parse(node.InnerText.Trim(), System.Globalization.CultureInfo.InvariantCulture); } catch (Exception) { }
        try { node = doc.SelectSingleNode("/Controls/BumpScroll"); if (node != null) bumpScroll = float.Parse(node.InnerText.Trim(), System.Globalization.CultureInfo.InvariantCulture); } catch (Exception) { }

        XmlNodeList actions = doc.SelectNodes("/Controls/Action");
        foreach (XmlNode a in actions)
        {
            XmlAttribute nameAttr = a.Attributes["name"];
            // Actions missing from defaultBindings are ignored. When an action appears twice, the
            // later element wins.
            if (nameAttr == null || !bindings.ContainsKey(nameAttr.Value)) continue;
            List<Binding> list = ParseList(a.InnerText);
            // A damaged value keeps the current list. A valid one replaces all of that action's
            // bindings instead of adding to them.
            if (list != null) bindings[nameAttr.Value] = list;
        }
    }

    static List<Binding> Get(string action)
    {
        if (bindings == null) Defaults();
        List<Binding> list;
        if (action != null && bindings.TryGetValue(action, out list)) return list;
        return null;
    }

    /// <summary>
    /// Held.
    /// </summary>
    public static bool GetKey(string action)
    {
        List<Binding> list = Get(action);
        if (list == null) return false;
        foreach (Binding b in list)
        {
            if (Input.GetKey(b.key) && b.ModifiersHeld()) return true;
        }
        return false;
    }

    /// <summary>
    /// Pressed this frame.
    /// </summary>
    public static bool GetKeyDown(string action)
    {
        List<Binding> list = Get(action);
        if (list == null) return false;
        foreach (Binding b in list)
        {
            if (Input.GetKeyDown(b.key) && b.ModifiersHeld()) return true;
        }
        return false;
    }

    /// <summary>
    /// Released this frame.
    /// </summary>
    public static bool GetKeyUp(string action)
    {
        List<Binding> list = Get(action);
        if (list == null) return false;
        foreach (Binding b in list)
        {
            // Modifiers are not checked on release, so letting go of the modifier before the key
            // still reports the key's release.
            if (Input.GetKeyUp(b.key)) return true;
        }
        return false;
    }

    /// <summary>
    /// True on the press, then again every few frames while the key stays held.
    /// </summary>
    public static bool GetKeyDownRepeat(string action)
    {
        if (GetKeyDown(action))
        {
            pressFrame[action] = Time.frameCount;
            return true;
        }
        int start;
        // A released key, or a held key with no recorded press, clears the entry, so the next
        // repeat starts again from a fresh press.
        if (!GetKey(action) || !pressFrame.TryGetValue(action, out start))
        {
            pressFrame.Remove(action);
            return false;
        }
        int held = Time.frameCount - start;
        // held counts frames since the press: held 15 is the first repeat, then every third frame
        // after it. A frame that is not polled is missed and not caught up.
        return held >= REPEAT_DELAY && (held - REPEAT_DELAY) % REPEAT_INTERVAL == 0;
    }
}
