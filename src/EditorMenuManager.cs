using UnityEngine;
using System;
using System.IO;

/// <summary>
/// The main menu's list of editor maps: one EditorListEntry per folder under
/// FileManager.GetEditorBaseDir(). Edit opens a map in the level editor; delete asks first, then
/// removes the map's folder with everything in it.
/// </summary>
public class EditorMenuManager : MonoBehaviour {
    public GameObject editorListEntryPrefab;
    public GameObject filePanel;
    public GameObject confirmDeletePanel;

    private EditorListEntry entryToDelete;

    public void OnEnable() {
        RefreshMapList();
    }

    /// <summary>
    /// Rebuilds the list from the folders on disk, newest first.
    /// </summary>
    public void RefreshMapList() {
        foreach (Transform tf in filePanel.transform) {
            Destroy(tf.gameObject);
        }

        string baseDir = FileManager.GetEditorBaseDir();
        if (!Directory.Exists(baseDir)) {
            return;
        }

        DirectoryInfo[] dirs = new DirectoryInfo(baseDir).GetDirectories();
        Array.Sort(dirs, delegate(DirectoryInfo d1, DirectoryInfo d2) {
            return d2.LastWriteTime.CompareTo(d1.LastWriteTime);
        });

        foreach (DirectoryInfo d in dirs) {
            GameObject go = (GameObject)Instantiate(editorListEntryPrefab);
            EditorListEntry entry = go.GetComponent<EditorListEntry>();
            entry.directory = d;

            go.transform.SetParent(filePanel.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Opens the map in the editor. A map whose save file is missing opens as a new map of that
    /// name, the way CreateMapMenuManager starts one; GameSpace then writes its save.
    /// </summary>
    public void EditEntryClicked(string mapName) {
        string savePath = FileManager.GetEditorBaseDir() + mapName + "/save.pf1";
        GameSpace.editorDirName = mapName;
        if (File.Exists(savePath)) {
            LoadingScreen.LoadGame(savePath, false, true, GameSpace.CATEGORY.EDITOR, -1);
        } else {
            LoadingScreen.LoadGame(null, false, true, GameSpace.CATEGORY.EDITOR, -1);
        }
    }

    public void DeleteEntryClicked(EditorListEntry entry) {
        entryToDelete = entry;
        confirmDeletePanel.SetActive(true);
    }

    public void DeleteConfirmedClicked() {
        if (entryToDelete != null && entryToDelete.directory != null && entryToDelete.directory.Exists) {
            Debug.Log("Deleting map: " + entryToDelete.directory.FullName);
            entryToDelete.directory.Delete(true);
        }
        entryToDelete = null;
        RefreshMapList();
        confirmDeletePanel.SetActive(false);
    }

    public void DeleteCancelledClicked() {
        entryToDelete = null;
        confirmDeletePanel.SetActive(false);
    }
}
