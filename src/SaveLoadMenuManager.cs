/*
 * Drives the in-game save/load menu for the current map or heap: it lists, writes, loads and
 * deletes saves, and it restarts or leaves the mission. Init sets the map GUID, category and heap
 * ID, which GetSaveUID and FileManager.GetSavesDir turn into the save folder. OnEnable refreshes
 * the list 0.05 seconds later, and the list stays untouched until mapGUID is set. Unlike
 * LoadGamePanel, the rows here carry no selection. Clicking a row copies its name into the input
 * field, and load, save and delete each act on that trimmed text plus ".pf1".
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class SaveLoadMenuManager : MonoBehaviour
{
    public GameObject saveGameEntryPrefab;
    public GameObject saveGameFilePanel;
    public GameObject saveGameInputField;
    public GameObject confirmDeletePanel;
    public GameObject confirmSavePanel;
    public GameObject navBar;
    public GameObject storyButtonNavBorder;
    public GameObject inceptionButtonNavBorder;
    public GameObject simulacrumButtonNavBorder;

    public GameObject heapButtonNavBorder;

    /// <summary>
    /// Copied to the nav bar's active state on each enable.
    /// </summary>
    public bool navBarVisible;

    string mapGUID;
    GameSpace.CATEGORY category;
    int heapID;

    public void OnEnable()
    {
        navBar.SetActive(navBarVisible);
        Invoke("RefreshSaveLoadList", 0.05f);
    }

    public void Init(string mapGUID, GameSpace.CATEGORY category, int heapID)
    {
        this.mapGUID = mapGUID;
        this.category = category;
        this.heapID = heapID;
    }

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

    /// <summary>
    /// Reloads whatever GameSpace last loaded, and a file takes precedence over a procedural map;
    /// if neither is set, nothing happens. The heap ID comes from GameSpace, not from this menu.
    /// </summary>
    public void RestartMission()
    {
        if (GameSpace.fileToLoad != null)
        {
            LoadingScreen.LoadGame(GameSpace.fileToLoad, GameSpace.embeddedLoad, GameSpace.editMode, category, GameSpace.heapID);
        }
        else if (GameSpace.proceduralMap != null)
        {
            LoadingScreen.LoadGame(GameSpace.proceduralMap, GameSpace.editMode, category, GameSpace.heapID);
        }
    }

    public void LeaveMission()
    {
        GameSpace.instance.LeaveGame();
    }

    public void RefreshSaveLoadList()
    {
        // Before Init runs, mapGUID is null and the old rows are left in place.
        if (mapGUID == null)
        {
            return;
        }

        foreach (Transform child in saveGameFilePanel.transform)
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

        int sortMethod = GameSettings.sortLoadSave;
        if (sortMethod == 0)
        {
            // Uses the same order as LoadGamePanel: 0 is newest first, otherwise the list is
            // sorted by name.
            Array.Sort(infos, delegate(FileInfo f1, FileInfo f2) { return f2.LastWriteTime.CompareTo(f1.LastWriteTime); });
        }
        else
        {
            Array.Sort(infos, delegate(FileInfo f1, FileInfo f2) { return f1.Name.CompareTo(f2.Name); });
        }

        // Rows are not marked selectable or selected here; the input field carries the choice.
        foreach (FileInfo f in infos)
        {
            GameObject row = Instantiate(saveGameEntryPrefab) as GameObject;
            SaveGameEntry entry = row.GetComponent<SaveGameEntry>();
            entry.file = f;
            row.transform.SetParent(saveGameFilePanel.transform);
            row.transform.localScale = Vector3.one;
            row.transform.localPosition = Vector3.zero;
        }
    }

    public void SaveGameRowClicked(string file)
    {
        // Load, save and delete all append ".pf1" to this text, so a name placed here works only
        // without the extension.
        saveGameInputField.GetComponent<InputField>().text = file;
    }

    public void LoadGameEntryClicked(bool forceEdit = false)
    {
        Debug.Log("LoadGameEntryClicked");

        string file = saveGameInputField.GetComponent<InputField>().text;
        file = file.Trim();

        if (file.Length <= 0)
        {
            return;
        }

        // The folder comes from this menu's heapID field, but the load passes GameSpace.heapID.
        string path = FileManager.GetSavesDir(GetSaveUID(), category, false) + file + ".pf1";
        if (File.Exists(path))
        {
            LoadingScreen.LoadGame(path, false, forceEdit, category, GameSpace.heapID);
        }
    }

    public void SaveGameEntryClicked(bool forceSave = false)
    {
        string file = saveGameInputField.GetComponent<InputField>().text;
        file = file.Trim();

        if (file.Length <= 0)
        {
            return;
        }

        // Only saving passes true for this argument; load and delete pass false.
        string path = FileManager.GetSavesDir(GetSaveUID(), category, true) + file + ".pf1";
        // An existing file opens the confirm panel instead of saving. ConfirmSaveClicked then
        // calls back with forceSave true. For example, saving "run1" a second time asks before
        // overwriting.
        if (!forceSave && File.Exists(path))
        {
            confirmSavePanel.SetActive(true);
        }
        else
        {
            // The second argument is true in play mode and false when editing.
            SaveGameManager.SaveMission(path, !GameSpace.editMode);
            RefreshSaveLoadList();
        }
    }

    public void TimeSortClicked()
    {
        GameSettings.sortLoadSave = 0;
        GameSettings.Write();

        RefreshSaveLoadList();
    }

    public void NameSortClicked()
    {
        GameSettings.sortLoadSave = 1;
        GameSettings.Write();

        RefreshSaveLoadList();
    }

    public void ConfirmSaveClicked()
    {
        SaveGameEntryClicked(true);
        confirmSavePanel.SetActive(false);
    }

    /// <summary>
    /// Acts on the typed name, not on a row. A missing file is skipped, but the field is still
    /// cleared and the list rebuilt.
    /// </summary>
    public void ConfirmDeleteClicked()
    {
        string file = saveGameInputField.GetComponent<InputField>().text;
        file = file.Trim();

        if (file.Length <= 0)
        {
            return;
        }

        string path = FileManager.GetSavesDir(GetSaveUID(), category, false) + file + ".pf1";
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        saveGameInputField.GetComponent<InputField>().text = string.Empty;

        RefreshSaveLoadList();

        confirmDeletePanel.SetActive(false);
    }
}
