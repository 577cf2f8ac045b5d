/*
 * Lists the saved games for one map or heap as selectable rows and loads the row the user picks.
 * Init stores the map GUID, category and heap ID, and GetSaveUID turns them into the key that
 * FileManager.GetSavesDir uses to find the save folder. OnEnable schedules RefreshList 0.05
 * seconds later, which rebuilds the rows from the *.pf1 files in that folder using the shared
 * GameSettings.sortLoadSave order. LoadGameClicked reads the selected row back, rebuilds the path
 * and hands it to LoadingScreen.LoadGame. CancelClicked only raises onClosed, so the owner must
 * tear the panel down.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class LoadGamePanel : MonoBehaviour
{
    public GameObject rowPrefab;
    public GameObject filePanel;

    [NonSerialized] public string mapGUID;

    [NonSerialized] public GameSpace.CATEGORY category;


    // Events:
    [System.Serializable]
    public class OnValueChanged : UnityEngine.Events.UnityEvent
    {
    }

    /// <summary>
    /// Raised by CancelClicked; StoryPanel listens to it to destroy this panel.
    /// </summary>
    public OnValueChanged onClosed;

    /// <summary>
    /// A negative value means no heap, and GetSaveUID then falls back to mapGUID.
    /// </summary>
    int heapID;


    public void Init(string mapGUID, GameSpace.CATEGORY category, int heapID)
    {
        this.mapGUID = mapGUID;
        this.category = category;
        this.heapID = heapID;
    }

    public void OnEnable()
    {
        // OnEnable already runs inside Instantiate, before the creator can call Init, so the short
        // delay lets Init set the fields before the folder is read.
        Invoke("RefreshList", 0.05f);
    }


    /// <summary>
    /// For example, category HEAP with heapID 4 gives "4"; HEAP with heapID -1 and every other
    /// category give mapGUID.
    /// </summary>
    string GetSaveUID()
    {
        if (category == GameSpace.CATEGORY.HEAP && heapID >= 0)
        {
            return heapID.ToString();
        }
        else
        {
            return mapGUID;
        }
    }


    public void RefreshList()
    {
        // Destroy takes effect at the end of the frame, so the old rows stay children while the
        // new rows are added.
        foreach (Transform child in filePanel.transform)
        {
            Destroy(child.gameObject);
        }

        string dir = FileManager.GetSavesDir(GetSaveUID(), category, false);
        if (!Directory.Exists(dir))
        {
            return;
        }

        DirectoryInfo d = new DirectoryInfo(dir);
        FileInfo[] infos = d.GetFiles("*.pf1");

        // A value of 0 sorts newest first by last write time; any other value sorts by file name,
        // ascending.
        int sortMethod = GameSettings.sortLoadSave;
        if (sortMethod == 0)
        {
            Array.Sort(infos, delegate(FileInfo f1, FileInfo f2) { return f2.LastWriteTime.CompareTo(f1.LastWriteTime); });
        }
        else
        {
            Array.Sort(infos, delegate(FileInfo f1, FileInfo f2) { return f1.Name.CompareTo(f2.Name); });
        }

        int count = 0;
        foreach (FileInfo f in infos)
        {
            GameObject row = Instantiate(rowPrefab);
            SaveGameEntry entry = row.GetComponent<SaveGameEntry>();
            entry.file = f;
            entry.selectable = true;
            // Only the first row in sort order starts selected, so loading works without a click.
            if (count == 0)
            {
                entry.selected = true;
            }
            row.transform.SetParent(filePanel.transform);
            row.transform.localScale = new Vector3(1, 1, 1);
            row.transform.localPosition = new Vector3(0, 0, 0);
            row.transform.localRotation = Quaternion.identity;
            count++;
        }
    }

    public void LoadGameClicked(bool forceEdit = false)
    {
        string @file = null;
        // Takes the first selected entry in child order; if no entry is selected, nothing loads.
        SaveGameEntry[] entries = filePanel.GetComponentsInChildren<SaveGameEntry>();
        foreach (SaveGameEntry ent in entries)
        {
            if (ent.selected)
            {
                // The .pf1 extension is dropped here and added back when the path is built.
                @file = Path.GetFileNameWithoutExtension(ent.file.Name);
                break;
            }
        }

        if (@file == null)
        {
            return;
        }
        @file = @file.Trim();

        if (@file.Length <= 0)
        {
            return;
        }

        string path = FileManager.GetSavesDir(GetSaveUID(), category, false) + @file + ".pf1";
        if (!File.Exists(path))
        {
            return;
        }
        // Passes this panel's heapID so a heap save is opened with the same key it was listed
        // under.
        LoadingScreen.LoadGame(path, false, forceEdit, category, heapID);
    }

    public void CancelClicked()
    {
        if (onClosed != null)
        {
            onClosed.Invoke();
        }
    }

    public void TimeSortClicked()
    {
        GameSettings.sortLoadSave = 0;
        GameSettings.Write();

        RefreshList();
    }

    public void NameSortClicked()
    {
        GameSettings.sortLoadSave = 1;
        GameSettings.Write();

        RefreshList();
    }
}
