/*
 * List row for one folder: assigning directory fills the name and date labels, and the edit and
 * delete buttons report to the first EditorMenuManager found.
 */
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
			// The folder's whole name, so "Level.v2" shows as "Level.v2". Setting null throws.
			text.text=_directory.Name;
            dateText.text = _directory.LastWriteTime.ToString();
        }
	}

	public void OnClick(){
	}

    public void EditButtonClicked()
    {
		// Passes the label text, which the directory setter filled with the folder name.
		FindObjectOfType<EditorMenuManager>().EditEntryClicked(text.text);
    }

    public void DeleteButtonClicked()
    {        
        FindObjectOfType<EditorMenuManager>().DeleteEntryClicked(this);
    }
}
