using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class EditorListEntry: MonoBehaviour {
    public Text text;
    public Text dateText;
	private DirectoryInfo _directory;
	
	public DirectoryInfo directory{
		get{
			return _directory;
		}
		set{
			_directory=value;
			// This drops everything after the last dot in the folder name, so "Level.v2" shows as
			// "Level". Setting null throws.
			text.text=Path.GetFileNameWithoutExtension(_directory.Name);
            dateText.text = _directory.LastWriteTime.ToString();
        }
	}

	public void OnClick(){
	}

    public void EditButtonClicked()
    {
		// Edit passes only the displayed name, while delete passes the whole row.
		FindObjectOfType<EditorMenuManager>().EditEntryClicked(text.text);
    }

    public void DeleteButtonClicked()
    {        
        FindObjectOfType<EditorMenuManager>().DeleteEntryClicked(this);
    }
}
