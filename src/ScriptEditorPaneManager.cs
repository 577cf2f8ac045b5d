/*
 * Lists the .prpl files in the current editor directory's scripts folder as sorted rows, and
 * handles the buttons that create, open, delete and compile those scripts. A delete is two steps:
 * DeleteScriptClicked stores the path and shows the confirm panel, then DeleteConfirmedClicked
 * acts on that stored path. Each create or delete ends by rebuilding the list from disk.
 */
using UnityEngine;
using System;
using System.IO;
using System.Diagnostics;
using UnityEngine.UI;

public class ScriptEditorPaneManager : MonoBehaviour{
    public GameObject scriptListEntryPrefab;
    public InputField createScriptInputField;
    public GameObject filePanel;
    public GameObject confirmDeletePanel;
    public Text compilerOutput;
    
    private string scriptToDelete;
    
    public void OnEnable() {
        RefreshScriptList ();
    }
    
    public void EditScriptClicked(String s ) {
        try {
            // Shell execute lets the operating system open the path with its associated program;
            // any failure is only logged.
            System.Diagnostics.Process.Start(new ProcessStartInfo(s) { UseShellExecute = true });
        } catch( Exception ex ) {
            UnityEngine.Debug.Log( "Exception: " + ex );
        }
    }
    
    public void DeleteScriptClicked( string text ) {
        scriptToDelete = text;
        
        confirmDeletePanel.SetActive( true );
    }
    
    public void DeleteConfirmedClicked() {
        if( scriptToDelete != null ) {
            UnityEngine.Debug.Log( "Deleting script: " + scriptToDelete );  
            GameSpace.instance.scriptManager.DeleteScript( scriptToDelete );
        }
        
        // Cleared even when nothing was deleted, so a later confirm without a new pick deletes
        // nothing.
        scriptToDelete = null;
        RefreshScriptList();
        
        confirmDeletePanel.SetActive( false );
    }
    
    public void CompileScriptsClicked() { 
        string output = GameSpace.instance.scriptManager.CompileAllScripts();
        compilerOutput.text = output;
    }
    
    public void RefreshScriptList() {
        // With no editor directory set, the old rows are left in place.
        if( GameSpace.editorDirName == null ) { return; }

        foreach( Transform tf in filePanel.transform ) {
            Destroy( tf.gameObject );
        }
        
        string baseDir = FileManager.GetEditorBaseDir() + GameSpace.editorDirName + "/scripts/";
        // CreateDirectory also returns an existing folder, so the listing never runs on a missing
        // path.
        DirectoryInfo dir = Directory.CreateDirectory( baseDir );
        
        FileInfo[] info = dir.GetFiles("*.prpl");

        // Case-insensitive, so "alpha.prpl" sorts before "Beta.prpl".
        Array.Sort( info, delegate( FileInfo f1, FileInfo f2) {
            return String.Compare( f1.Name, f2.Name, true );
        } );
        
        foreach( FileInfo f in info) {
            GameObject go = (GameObject)Instantiate( scriptListEntryPrefab );
            ScriptListEntry scriptListEntry = go.GetComponent<ScriptListEntry>();
            scriptListEntry.file = f;
                
            go.transform.SetParent( filePanel.transform );
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
        }
    }  

    public void CreateScriptButtonClicked() {
        string text = createScriptInputField.text.Trim();
        if( text != null && text != String.Empty ) {
            // Turns a typed "foo.prpl" into "foo" so the file doesn't become "foo.prpl.prpl".
            if( text.EndsWith (".prpl" ) ) {
                text = text.Substring( 0, text.Length-5 );
            }
            
            // An existing script is left untouched; a new one gets a first line built from its
            // name and the current local time.
            if( !FileManager.ScriptExists( FileManager.GetEditorBaseDir() + GameSpace.editorDirName, text + ".prpl" ) ) {
                FileManager.CreateScript( FileManager.GetEditorBaseDir() + GameSpace.editorDirName, text + ".prpl", "# --" + text + "-- " + DateTime.Now.ToString()  );
            }
        }
        
        RefreshScriptList();
    }
}
