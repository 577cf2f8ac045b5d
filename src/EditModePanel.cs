using UnityEngine;

/// <summary>
/// The save panel in edit mode: saves the map being edited
/// to its folder's save.pf1, the file the editor's map list opens.
/// </summary>
public class EditModePanel : MonoBehaviour
{
    public void SaveClicked()
    {
        SaveGameManager.SaveMission(FileManager.GetEditorBaseDir() + GameSpace.editorDirName + "/save.pf1", false);
    }
}
