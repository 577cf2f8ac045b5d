using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the script list, forwarding edit and delete clicks to the pane manager with the
/// file's full path.
/// </summary>
public class ScriptListEntry : MonoBehaviour {
    public Text text;

    /// <summary>
    /// A reference to this entry's file instance.
    /// Defaults to null.
    /// </summary>
    private System.IO.FileInfo _file = null;

    /// <summary>
    /// Gets or sets the file.
    /// </summary>
    /// <value>The file.</value>
    public System.IO.FileInfo file
    {
        get
        { 
            return _file;
        }
        set
        {
            _file = value;
            // The label shows the name without its extension, so "a.prpl" shows as "a". Assigning
            // null throws here.
            text.text = System.IO.Path.GetFileNameWithoutExtension(_file.Name);
        }
    }

    public void OnClick()
    {
    }

    public void EditButtonClicked()
    {
        // This finds an active manager in the scene; if there is none, the next line throws.
        ScriptEditorPaneManager manager = GameObject.FindObjectOfType<ScriptEditorPaneManager>();
        manager.EditScriptClicked(this.file.FullName);
    }

    public void DeleteButtonClicked()
    {
        ScriptEditorPaneManager manager = GameObject.FindObjectOfType<ScriptEditorPaneManager>();
        manager.DeleteScriptClicked(this.file.FullName);
    }
}
