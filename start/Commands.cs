// The start's typed commands: frames, call, click, drag, set, mouse, pick, key, hold, release, wheel, show, quit (one a line).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Each command runs on the live scene, and most of them run at least one frame afterwards (call,
/// click, drag, set, mouse, pick, key, hold, release, wheel), so the game's own update code sees
/// the change before the next line is read.
/// </summary>
public static class Commands
{
    // Runs one command line; false when the start should end.
    public static bool Execute(string line, TextWriter output)
    {
        string[] words = Split(line);
        // A blank line, or one of only spaces, does nothing and keeps the start reading.
        if (words.Length == 0)
            return true;
        // Any exception from one line is printed and swallowed, so a bad path, a bad number or an
        // error thrown by the game ends only that command.
        try
        {
            switch (words[0])
            {
                case "frames":
                    PlayerLoop.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                    break;
                case "call":
                    Call(Find(words[1]), words[2], words.Skip(3).ToArray(), output);
                    break;
                case "click":
                    PointerClick.Send(Find(words[1]));
                    PlayerLoop.RunFrame();
                    break;
                case "drag":
                    PointerDrag.Send(Find(words[1]), Find(words[2]));
                    PlayerLoop.RunFrame();
                    break;
                case "set":
                    Set(Find(words[1]), string.Join(" ", words.Skip(2)));
                    break;
                case "mouse":
                    // Invariant culture makes "12.5" parse the same under any system locale; the
                    // two numbers become x and y with z 0.
                    Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0);
                    PlayerLoop.RunFrame();
                    break;
                case "pick":
                    SkywardRay.FileBrowser.SkywardFileBrowser.Pick(string.Join(" ", words.Skip(1)));
                    PlayerLoop.RunFrame();
                    break;
                case "key":
                    // The key name ignores case, so "space" and "Space" give the same KeyCode; a
                    // press runs two frames, where hold and release run one.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    PlayerLoop.RunFrames(2);
                    break;
                case "hold":
                case "release":
                    Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words[0] == "hold");
                    PlayerLoop.RunFrame();
                    break;
                case "wheel":   // the wheel turned by D for one frame
                    Input.SetAxis("Mouse ScrollWheel", float.Parse(words[1], CultureInfo.InvariantCulture));
                    PlayerLoop.RunFrame();
                    // Setting the axis back to 0 and running a second frame leaves the wheel
                    // turned for exactly one frame, e.g. "wheel 0.1" gives 0.1 for one frame, then
                    // 0.
                    Input.SetAxis("Mouse ScrollWheel", 0f);
                    PlayerLoop.RunFrame();
                    break;
                case "show":
                    // With a path only that object's subtree is printed; otherwise every root in
                    // turn.
                    if (words.Length > 1)
                        Show(Find(words[1]).transform, "", output);
                    else
                        foreach (GameObject root in PlayerLoop.RootObjects())
                            Show(root.transform, "", output);
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            // Errors thrown inside a method called through reflection arrive wrapped in
            // TargetInvocationException, so the inner one is printed to show the game's own error.
            output.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
        }
        return true;
    }

    // Words split on blanks; "double quotes" keep blanks inside one word.
    static string[] Split(string line)
    {
        List<string> words = new List<string>();
        int i = 0;
        while (i < line.Length)
        {
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            if (line[i] == '"')
            {
                // A quote opens a word only at a word's start; without a closing quote the word
                // runs to the end of the line, e.g. set Name "a b gives the words set, Name and a
                // b.
                int end = line.IndexOf('"', i + 1);
                if (end < 0) end = line.Length;
                words.Add(line.Substring(i + 1, end - i - 1));
                i = end + 1;
            }
            else
            {
                int end = i;
                while (end < line.Length && !char.IsWhiteSpace(line[end])) end++;
                words.Add(line.Substring(i, end - i));
                i = end;
            }
        }
        return words.ToArray();
    }

    // An active object by its path from a root, e.g. "Canvas/MainMenuPanel/PlayButton".
    public static GameObject Find(string path)
    {
        string[] parts = path.Trim('/').Split('/');
        int n;
        string first = Nth(parts[0], out n);   // a root too: "NAME#N" the N-th active root of that name
        foreach (GameObject root in PlayerLoop.RootObjects())
        {
            // n counts down only for roots that match by name and are active, because of
            // short-circuiting: for "Canvas#2" the first such root takes n from 2 to 1 and is
            // skipped, and the second takes it to 0 and is searched.
            if (root.name != first || !root.activeInHierarchy || --n > 0)
                continue;
            Transform t = root.transform;
            for (int i = 1; i < parts.Length && t != null; i++)
                t = Child(t, parts[i]);
            if (t != null && t.gameObject.activeInHierarchy)
                return t.gameObject;
            // Without #N the loop goes on to later roots of the same name until the path resolves;
            // with #N only the chosen root is tried.
            if (first != parts[0])
                break;
        }
        throw new ArgumentException("no active object at " + path);
    }

    // The active child of that name; "NAME#N" the N-th of several (from 1), e.g. "ComboBoxItem(Clone)#2".
    static Transform Child(Transform t, string name)
    {
        int n;
        name = Nth(name, out n);
        foreach (Transform c in t)
            if (c.name == name && c.gameObject.activeSelf && --n == 0)
                return c;
        return null;
    }

    // "NAME#N": NAME and N (1 without #N).
    static string Nth(string name, out int n)
    {
        int mark = name.LastIndexOf('#');
        // mark > 0 keeps a name that starts with '#' whole, and text after '#' that is not a
        // number also leaves the name whole with n = 1, e.g. "A#x" stays "A#x".
        if (mark > 0 && int.TryParse(name.Substring(mark + 1), out n))
            return name.Substring(0, mark);
        n = 1;
        return name;
    }

    // Calls a public method of a component on go, as a button or field wired to it would.
    static void Call(GameObject go, string method, string[] args, TextWriter output)
    {
        foreach (Component c in go.GetComponents<Component>())
        {
            foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] ps = m.GetParameters();
                // The first public method found with this name and argument count is invoked; if
                // converting an argument throws, no other overload is tried.
                if (m.Name != method || ps.Length != args.Length)
                    continue;
                object[] values = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    values[i] = Convert(args[i], ps[i].ParameterType);
                object result = m.Invoke(c, values);
                // A non-void result is printed with WriteLine, so a null result prints an empty
                // line; void methods print nothing.
                if (m.ReturnType != typeof(void))
                    output.WriteLine(result);
                PlayerLoop.RunFrame();
                return;
            }
        }
        throw new ArgumentException("no public method " + method + " with " + args.Length + " arguments on " + go.name);
    }

    static object Convert(string s, Type type)
    {
        if (type == typeof(string)) return s;
        if (type.IsEnum) return Enum.Parse(type, s, true);
        if (type == typeof(bool)) return bool.Parse(s);
        // A component parameter takes a path and gets that type's component on the object found
        // there, which is null when the object has none.
        if (typeof(Component).IsAssignableFrom(type)) return Find(s).GetComponent(type);
        if (type == typeof(GameObject)) return Find(s);
        // Any other type goes through ChangeType with invariant culture, e.g. "0.5" for a float or
        // "3" for an int.
        return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    // An InputField's text, a Toggle, a Slider or a Dropdown value, or a ColorPicker's colour (#RRGGBB).
    static void Set(GameObject go, string value)
    {
        InputField input = go.GetComponent<InputField>();
        Toggle toggle = go.GetComponent<Toggle>();
        Slider slider = go.GetComponent<Slider>();
        Dropdown dropdown = go.GetComponent<Dropdown>();
        ColorPicker picker = go.GetComponent<ColorPicker>();
        Color color;
        // The checks run in this order and the first component present wins; a ColorPicker given
        // text that is not an HTML colour falls through to the exception.
        if (input != null) { input.text = value; input.onEndEdit.Invoke(input.text); }   // typed, then the field left
        else if (toggle != null) toggle.isOn = bool.Parse(value);
        else if (slider != null) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
        else if (dropdown != null) dropdown.value = int.Parse(value);
        else if (picker != null && ColorUtility.TryParseHtmlString(value, out color)) picker.CurrentColor = color;
        else throw new ArgumentException(go.name + " has no InputField, Toggle, Slider, Dropdown or ColorPicker for " + value);
        PlayerLoop.RunFrame();
    }

    static void Show(Transform t, string indent, TextWriter output)
    {
        // An inactive object and its whole subtree are left out of the listing.
        if (!t.gameObject.activeInHierarchy)
            return;
        Text text = t.GetComponent<Text>();
        InputField input = t.GetComponent<InputField>();
        // Text is preferred over InputField, and newlines are written as \n, so each object stays
        // on one output line, indented two spaces per level.
        string shown = text != null ? text.text : input != null ? input.text : null;
        output.WriteLine(indent + t.name + (!string.IsNullOrEmpty(shown) ? "  \"" + shown.Replace("\n", "\\n") + "\"" : ""));
        foreach (Transform c in t)
            Show(c, indent + "  ", output);
    }
}
