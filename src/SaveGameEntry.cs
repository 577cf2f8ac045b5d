/*
 * One row in a save-file list. Assigning file shows the file name without its extension and the
 * last write time. When selectable, a single click makes this the only selected row and a double
 * click asks the parent LoadGamePanel to load. Otherwise a single click sends the name to
 * SaveLoadMenuManager and a double click asks it to load.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SaveGameEntry : MonoBehaviour
{
    public Text text;
    public Text dateText;
    /// <summary>
    /// Not serialized by Unity, so it stays false unless code sets it.
    /// </summary>
    [NonSerialized]
    public bool selectable;
    public Color selectedColor = new Color(0.42f, 0.56f, 1f, 1f);
    public Color normalColor = new Color(0.42f, 0.56f, 0.7f, 0.39f);
    /// <summary>
    /// Starting at float.MinValue makes the first click's time gap huge, so that click is never
    /// taken as a double click.
    /// </summary>
    float lastClickTime=float.MinValue;
    private bool _selected;
    private FileInfo _file;

    public bool selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected=value;
            // Tints the first Image found on this object or its children.
            Image image = GetComponentInChildren<Image>();
            if (_selected)
                image.color = selectedColor;
            else
                image.color = normalColor;
        }
    }

    public FileInfo file
    {
        get
        {
            return _file;
        }
        set
        {
            _file = value;
            text.text = Path.GetFileNameWithoutExtension(_file.Name);
            dateText.text = _file.LastWriteTime.ToString();
        }
    }

    public void OnClick()
    {
        float newTime = Time.time;
        // Two clicks less than 0.25 s of game time apart count as a double click, for example at
        // 3.0 and 3.2.
        if (newTime - lastClickTime < 0.25f)
        { // double click
            lastClickTime=float.MinValue;
            if (selectable)
                transform.GetComponentInParent<LoadGamePanel>().LoadGameClicked(false);
            else
                FindObjectOfType<SaveLoadMenuManager>().LoadGameEntryClicked(false);
        }
        else if (selectable)
        {
            if (!this.selected)
            {
                // Clears every sibling row, this one included, before selecting this row.
                SaveGameEntry[] entries = transform.parent.GetComponentsInChildren<SaveGameEntry>();
                foreach (SaveGameEntry entry in entries)
                {
                    entry.selected = false;
                }
                this.selected = true;
            }
        }
        else
        {
            FindObjectOfType<SaveLoadMenuManager>().SaveGameRowClicked(text.text);
        }
        lastClickTime = newTime;
    }
}
