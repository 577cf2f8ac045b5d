/*
 * Shows script trace messages in an on-screen box in edit mode, and appends print messages to a
 * file. The static methods go through the instance registered in Awake, so they need a live
 * DebugText first. LogMessage adds a line to a queue created with size 64 and marks it dirty.
 * Update rebuilds the text at most once per frame, only when dirty. The collapse toggle shrinks
 * the box to a single strip.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.IO;

public class DebugText : MonoBehaviour
{

    public static DebugText instance;

    public GameObject scrollView;
    public GameObject scrollBar;
    public Text text;

    private bool dirty;

    /// <summary>
    /// Each entry is one finished line, "[x,y] script: message".
    /// </summary>
    private FixedSizedQueue<string> traceQueue = new FixedSizedQueue<string>(64);
    
    private bool _collapsed;
    public bool collapsed {
        get {
            return _collapsed;
        }
        set {
            _collapsed = value;
            if (_collapsed) {
                (transform as RectTransform).sizeDelta = new Vector2(300, 15);
                scrollView.SetActive(false);
                scrollBar.SetActive(false);
            } else {
                (transform as RectTransform).sizeDelta = new Vector2(300, 115);
                scrollView.SetActive(true);
                scrollBar.SetActive(true);
            }
        }
    }

    private void Awake()
    {
        DebugText.instance = this;
    }

    private void OnEnable()
    {
        // Update does not run while disabled, so this forces a redraw of messages logged in the
        // meantime.
        dirty = true;
    }

    int updateCount = 0;
    private void Update()
    {
        // Clear the PrintLog at the start of the game!!!
        if (updateCount == 0 && GameSpace.editMode) {
            ClearPrintLog();
        }

        if (dirty) {
            dirty = false;
            text.text = GetTraceLog();
        }

        updateCount++;
    }

    public static void LogMessage(CrplCore core, string message)
    {
        if (GameSpace.editMode) {
            // The cell is the unit's world position divided by GRID_SIZE, truncated toward zero by
            // the int cast.
            int x = (int)(core.baseUnit.transform.position.x / GameSpace.GRID_SIZE);
            int y = (int)(core.baseUnit.transform.position.y / GameSpace.GRID_SIZE);
            instance.traceQueue.Enqueue("[" + x + "," + y + "] " + core.scriptName + ": " + message);
            instance.dirty = true;
        }
    }

    public static void PrintMessage(CrplCore core, string message)
    {
        if (GameSpace.editMode) {
            int x = (int)(core.baseUnit.transform.position.x / GameSpace.GRID_SIZE);
            int y = (int)(core.baseUnit.transform.position.y / GameSpace.GRID_SIZE);
            // A file error is logged and swallowed, so a script print never throws.
            try {
                System.IO.File.AppendAllText(FileManager.GetPrintFile(), "[" + x + "," + y + "] " + core.scriptName + ": " + message + "\r\n");
            } catch (System.Exception ex) {
                Debug.Log("Print Could not write to " + FileManager.GetPrintFile() + ". " + ex.Message);
            }
        }
    }

    public static void ClearPrintLog()
    {
        if (GameSpace.editMode) {
            try {
                System.IO.File.WriteAllText(FileManager.GetPrintFile(), string.Empty);
            } catch (System.Exception ex) {
                Debug.Log("ClearPrintLog Could not write to " + FileManager.GetPrintFile() + ". " + ex.Message);
            }
        }
    }

    public static void ClearMessages()
    {
        instance.traceQueue.Clear();
        instance.dirty = true;
    }

    public string GetTraceLog()
    {
        StringBuilder sb = new StringBuilder();
        // Every line, including the last, ends with "\n".
        foreach (string trace in traceQueue) {
            sb.Append(trace);
            sb.Append("\n");
        }
        return sb.ToString();
    }

    public void CollapseButtonClicked()
    {
        collapsed = !collapsed;
    }

    public void ClearButtonClicked()
    {
        ClearMessages();
    }

}
