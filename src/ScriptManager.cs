using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Keeps the mission's scripts, by file name (e.g. "Mover.prpl"). In edit mode they are read from
/// the map's scripts folder each time CompileAllScripts runs; in play the copies saved with the
/// mission ("scripts" tag) are used.
/// </summary>
public class ScriptManager {

    private Dictionary<string, string> scripts = new Dictionary<string, string>();

    /// <summary>
    /// Re-reads the scripts (edit mode), compiles each one afresh and recompiles the cores that run
    /// them. Returns the compiler's messages, one line a script.
    /// </summary>
    public string CompileAllScripts() {
        if (GameSpace.editMode) {
            ReadScriptsFolder();
        }
        GameSpace.instance.compileCache.Clear();

        StringBuilder output = new StringBuilder();
        foreach (string name in GetScriptNames()) {
            string message;
            List<CrplCore.Command> commands;
            Dictionary<string, int> funcTable;
            Dictionary<string, CrplCore.Data> inputVars;
            new CrplCompiler().Compile(name, scripts[name], out message, out commands, out funcTable, out inputVars, true);
            output.Append(message).Append("\n");
        }
        if (scripts.Count == 0) {
            output.Append("No scripts.\n");
        }

        // Running cores pick up the new code (this resets their state, as a recompile does).
        foreach (CrplCore core in new List<CrplCore>(GameSpace.instance.activeCrplCores)) {
            if (core.scriptName != null && scripts.ContainsKey(core.scriptName)) {
                core.Compile();
            }
        }
        return output.ToString();
    }

    /// <summary>
    /// The source of a script, or null if the mission has no script of that name.
    /// </summary>
    public string GetScript(string scriptName) {
        string code;
        if (scriptName != null && scripts.TryGetValue(scriptName, out code)) {
            return code;
        }
        return null;
    }

    public List<string> GetScriptNames() {
        List<string> names = new List<string>(scripts.Keys);
        names.Sort(delegate(string a, string b) {
            return String.Compare(a, b, true);
        });
        return names;
    }

    /// <summary>
    /// Deletes the script file and forgets the script.
    /// </summary>
    public void DeleteScript(string fullPath) {
        if (File.Exists(fullPath)) {
            File.Delete(fullPath);
        }
        string name = Path.GetFileName(fullPath);
        scripts.Remove(name);
        GameSpace.instance.compileCache.Remove(name);
    }

    public NBT.Tags.Tag WriteData() {
        NBT.Tags.TagCompound c = new NBT.Tags.TagCompound();
        foreach (KeyValuePair<string, string> p in scripts) {
            c.Add(p.Key, new NBT.Tags.TagString(p.Value));
        }
        return c;
    }

    /// <summary>
    /// Takes the scripts saved with the mission. In edit mode the scripts folder is the source, so
    /// the saved copies are not used.
    /// </summary>
    public void ReadData(NBT.Tags.Tag tag) {
        if (GameSpace.editMode) {
            return;
        }
        scripts.Clear();
        foreach (KeyValuePair<string, NBT.Tags.Tag> p in (NBT.Tags.TagCompound)tag) {
            scripts[p.Key] = (string)p.Value;
        }
        GameSpace.instance.compileCache.Clear();
    }

    private void ReadScriptsFolder() {
        scripts.Clear();
        if (GameSpace.editorDirName == null) {
            return;
        }
        string dir = FileManager.GetEditorBaseDir() + GameSpace.editorDirName + "/scripts/";
        if (!Directory.Exists(dir)) {
            return;
        }
        foreach (FileInfo f in new DirectoryInfo(dir).GetFiles("*.prpl")) {
            scripts[f.Name] = File.ReadAllText(f.FullName);
        }
    }
}
