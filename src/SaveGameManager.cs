/*
 * Saves and loads game state as files made of a 4-byte uncompressed length followed by a GZip
 * stream. Three string sets (favorites, hidden, reports) are stored as small XML documents.
 * Achievements, completion stats, the save log, simulacrum history, ship inventories and whole
 * missions are stored as tag trees, each framed by a compound type byte and the name "root".
 * WriteData and ReadData/ReadDataEmbedded are the shared endpoints of that framing; the online
 * cache alone bypasses them as plain text. SaveMission gathers GameSpace.instance and its
 * subsystems into one TagCompound, and LoadMission replays it in a fixed order: objects are
 * registered by UID first, late passes then resolve cross-references, and the UID tables are
 * cleared at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using NBT.Tags;
using UnityEngine;
using Debug = UnityEngine.Debug;
using TagList = NBT.Tags.TagList;

/// <summary>
/// Stateless, static-only helper: every member reads or writes files, Unity resources or the
/// GameSpace/Particles/Bonds singletons, so nothing is kept between calls.
/// </summary>
public class SaveGameManager
{
    public SaveGameManager()
    {
    }

    /// <summary>
    /// Builds an XML document whose root element is "favorites" and writes the set under a "data"
    /// child via XMLHelper, then stores the bytes through WriteData into the mission heap
    /// directory.
    /// </summary>
    public static void SaveFavorites(HashSet<string> favorites)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        System.Xml.XmlElement root = doc.CreateElement("favorites");
        doc.AppendChild(root);

        // HashSet has no defined order, so the array order, and therefore the element order in the
        // file, is arbitrary; loading puts it back into a set, so order never matters.
        string[] saveObject = new string[favorites.Count];
        favorites.CopyTo(saveObject);

        XMLHelper.WriteNode(root, "data", saveObject);

        MemoryStream output = new MemoryStream();
        doc.Save(output);
        byte[] outArray = output.ToArray();
        // WriteData creates the heap directory if needed and replaces any existing favorites.dat.
        WriteData(outArray, FileManager.GetMissionHeapDir() + "favorites.dat", true, true);
    }

    /// <summary>
    /// Returns the saved favorites, or an empty set on any failure, so callers never get null.
    /// </summary>
    public static HashSet<string> LoadFavorites()
    {
        try
        {
            // There is no existence check here: a missing file makes ReadData log the error and
            // return null, new MemoryStream(null) then throws, and the catch below turns that into
            // an empty set.
            byte[] inArray = ReadData(FileManager.GetMissionHeapDir() + "favorites.dat");
            MemoryStream input = new MemoryStream(inArray);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs that the file
            // might reference.
            doc.XmlResolver = null;
            doc.Load(input);
            System.Xml.XmlNode root = doc.SelectSingleNode("/favorites");

            string[] saveObject = XMLHelper.ReadStringArrayNode(root, "data");
            // A null array and a zero-length array are treated alike; both give a fresh empty set.
            if (saveObject == null || saveObject.Length == 0)
                return new HashSet<string>();
            else
                return new HashSet<string>(saveObject);
        }
        catch (Exception)
        {
            return new HashSet<string>();
        }
    }

    /// <summary>
    /// Same XML layout as SaveFavorites, with root element "hidden" and file hidden.dat.
    /// </summary>
    public static void SaveHidden(HashSet<string> hidden)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        System.Xml.XmlElement root = doc.CreateElement("hidden");
        doc.AppendChild(root);

        string[] saveObject = new string[hidden.Count];
        hidden.CopyTo(saveObject);

        XMLHelper.WriteNode(root, "data", saveObject);

        MemoryStream output = new MemoryStream();
        doc.Save(output);
        byte[] outArray = output.ToArray();
        WriteData(outArray, FileManager.GetMissionHeapDir() + "hidden.dat", true, true);
    }

    /// <summary>
    /// Unlike LoadFavorites, this checks for the file first, so a missing hidden.dat gives an empty
    /// set without the error log from ReadData.
    /// </summary>
    public static HashSet<string> LoadHidden()
    {
        try
        {
            if (!File.Exists(FileManager.GetMissionHeapDir() + "hidden.dat"))
                return new HashSet<string>();
            byte[] inArray = ReadData(FileManager.GetMissionHeapDir() + "hidden.dat");
            MemoryStream input = new MemoryStream(inArray);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(input);
            // The root name must match the "hidden" element written by SaveHidden; the XML loaders
            // each select their own root name.
            System.Xml.XmlNode root = doc.SelectSingleNode("/hidden");
            string[] saveObject = XMLHelper.ReadStringArrayNode(root, "data");
            if (saveObject == null || saveObject.Length == 0)
                return new HashSet<string>();
            else
                return new HashSet<string>(saveObject);
        }
        catch (Exception)
        {
            return new HashSet<string>();
        }
    }

    /// <summary>
    /// Same XML layout as SaveFavorites, with root element "reports" and file reports.dat.
    /// </summary>
    public static void SaveReports(HashSet<string> reports)
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        System.Xml.XmlElement root = doc.CreateElement("reports");
        doc.AppendChild(root);

        string[] saveObject = new string[reports.Count];
        reports.CopyTo(saveObject);

        XMLHelper.WriteNode(root, "data", saveObject);

        MemoryStream output = new MemoryStream();
        doc.Save(output);
        byte[] outArray = output.ToArray();
        WriteData(outArray, FileManager.GetMissionHeapDir() + "reports.dat", true, true);
    }

    /// <summary>
    /// Returns the saved report entries, or an empty set on any failure, including a missing file
    /// (which is logged by ReadData first).
    /// </summary>
    public static HashSet<string> LoadReports()
    {
        try
        {
            byte[] inArray = ReadData(FileManager.GetMissionHeapDir() + "reports.dat");
            MemoryStream input = new MemoryStream(inArray);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            doc.Load(input);
            System.Xml.XmlNode root = doc.SelectSingleNode("/reports");

            string[] saveObject = XMLHelper.ReadStringArrayNode(root, "data");
            if (saveObject == null || saveObject.Length == 0)
                return new HashSet<string>();
            else
                return new HashSet<string>(saveObject);
        }
        catch (Exception)
        {
            return new HashSet<string>();
        }
    }


					
	/// <summary>
	/// Asks Achievements for its tag tree and writes it to ach_stat.dat in the base data directory,
	/// so it is stored outside the mission heap folder used by the XML sets.
	/// </summary>
	public static void SaveAchievementsAndStats()
    {
        TagCompound baseTag = Achievements.instance.WriteData();
        MemoryStream ms = new MemoryStream();
        // The frame every tag file here uses: one type byte for a compound, the name "root", then
        // the compound payload; the loaders skip the first two parts in that order.
        byte[] headerData = new byte[]{(byte)Tag.cTagCompound};
		ms.Write(headerData, 0, 1);
		
		TagString.WriteString(ms, "root");
		
		baseTag.writeTag(ms);

		
		// The bytes are taken before the stream is closed; ToArray copies the whole written
		// content regardless of the current position.
		byte[] outArray = ms.ToArray();
	    ms.Close();
		
		string path = FileManager.GetBaseDataDir() + "ach_stat.dat";
		// The framed tag bytes go through WriteData, which adds the 4-byte length and GZip
		// compression.
		WriteData(outArray, path, false, false);
	}
	
	
	/// <summary>
	/// Restores achievements and stats from ach_stat.dat; with no file it returns at once and
	/// leaves Achievements unchanged.
	/// </summary>
	public static void LoadAchievementsAndStats()
    {
	    Debug.Log("LoadAchievementsAndStats");
		string path = FileManager.GetBaseDataDir() + "ach_stat.dat";
		
		if (!File.Exists(path))
			return;
		
        try
        {
    		byte[] inArray = ReadData(path);
    		MemoryStream input = new MemoryStream(inArray);
    		// The type byte and root name are consumed only to move the stream to the compound
    		// payload; their values are not used.
    		byte type = (byte)input.ReadByte();
    		// name
    		string name = NBT.Tags.TagString.ReadString(input);
    		
    		// Parses the compound payload that follows the frame; a truncated or corrupt file
    		// throws here and ends in the catch.
    		TagCompound baseTag = new TagCompound(input);
    
    		Achievements.instance.ReadData(baseTag);
    
    		input.Close();
        }
        catch (Exception e)
        {
            // Failures are logged and swallowed, so callers cannot tell a failed load from a
            // successful one.
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
	}


    #region Mission Completion
    /// <summary>
    /// Same frame and compression as SaveAchievementsAndStats, written to mcs.dat from
    /// MissionCompletionStats.
    /// </summary>
    public static void SaveMissionCompletionStats()
    {
        TagCompound baseTag = MissionCompletionStats.WriteData();
        MemoryStream ms = new MemoryStream();
        byte[] headerData = new byte[] { (byte)Tag.cTagCompound };
        ms.Write(headerData, 0, 1);

        TagString.WriteString(ms, "root");

        baseTag.writeTag(ms);

        byte[] outArray = ms.ToArray();
        ms.Close();

        string path = FileManager.GetBaseDataDir() + "mcs.dat";
        WriteData(outArray, path, false, false);
    }

    /// <summary>
    /// Mirror of SaveMissionCompletionStats; a missing file returns silently and read errors are
    /// only logged.
    /// </summary>
    public static void LoadMissionCompletionStats()
    {
        string path = FileManager.GetBaseDataDir() + "mcs.dat";

        if (!File.Exists(path))
            return;

        try
        {
            byte[] inArray = ReadData(path);
            MemoryStream input = new MemoryStream(inArray);
            byte type = (byte)input.ReadByte();
            // name
            string name = NBT.Tags.TagString.ReadString(input);

            TagCompound baseTag = new TagCompound(input);

            MissionCompletionStats.ReadData(baseTag);

            input.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion

    #region Save Log

    /// <summary>
    /// Same framing as the other tag files, stored as savelog.dat from MissionSaveLog.
    /// </summary>
    public static void SaveMissionSaveLog()
    {
        TagCompound baseTag = MissionSaveLog.WriteData();
        MemoryStream ms = new MemoryStream();
        byte[] headerData = new byte[] { (byte)Tag.cTagCompound };
        ms.Write(headerData, 0, 1);

        TagString.WriteString(ms, "root");

        baseTag.writeTag(ms);

        byte[] outArray = ms.ToArray();
        ms.Close();

        string path = FileManager.GetBaseDataDir() + "savelog.dat";
        WriteData(outArray, path, false, false);
    }

    /// <summary>
    /// Reads savelog.dat back into MissionSaveLog; a missing file is skipped and errors are logged,
    /// not thrown.
    /// </summary>
    public static void LoadMissionSaveLog()
    {
        string path = FileManager.GetBaseDataDir() + "savelog.dat";

        if (!File.Exists(path))
            return;

        try
        {
            byte[] inArray = ReadData(path);
            MemoryStream input = new MemoryStream(inArray);
            byte type = (byte)input.ReadByte();
            // name
            string name = NBT.Tags.TagString.ReadString(input);

            TagCompound baseTag = new TagCompound(input);

            MissionSaveLog.ReadData(baseTag);

            input.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion

    #region Simulacrum History

    /// <summary>
    /// Same framing as the other tag files, stored as simu_hist.dat from SimulacrumHistory.
    /// </summary>
    public static void SaveSimulacrumHistory()
    {
        TagCompound baseTag = SimulacrumHistory.WriteData();
        MemoryStream ms = new MemoryStream();
        byte[] headerData = new byte[] { (byte)Tag.cTagCompound };
        ms.Write(headerData, 0, 1);

        TagString.WriteString(ms, "root");

        baseTag.writeTag(ms);

        byte[] outArray = ms.ToArray();
        ms.Close();

        string path = FileManager.GetBaseDataDir() + "simu_hist.dat";
        WriteData(outArray, path, false, false);
    }

    /// <summary>
    /// Reads simu_hist.dat back into SimulacrumHistory; a missing file is skipped and errors are
    /// logged, not thrown.
    /// </summary>
    public static void LoadSimulacrumHistory()
    {
        string path = FileManager.GetBaseDataDir() + "simu_hist.dat";

        if (!File.Exists(path))
            return;

        try
        {
            byte[] inArray = ReadData(path);
            MemoryStream input = new MemoryStream(inArray);
            byte type = (byte)input.ReadByte();
            // name
            string name = NBT.Tags.TagString.ReadString(input);

            TagCompound baseTag = new TagCompound(input);

            SimulacrumHistory.ReadData(baseTag);

            input.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion

    #region Simulacrum Online Cache

    /// <summary>
    /// Stores the string as plain text with no length prefix or GZip, so this file must be read
    /// with File.ReadAllText and never through ReadData.
    /// </summary>
    public static void SaveSimulacrumOnlineCache(string data)
    {
        string path = FileManager.GetBaseDataDir() + "simu_online_cache.dat";
        try
        {
            // Overwrites any previous cache; failures are logged only.
            File.WriteAllText(path, data);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Returns the cached text, or string.Empty when the file is missing or cannot be read, so
    /// callers never receive null.
    /// </summary>
    public static string LoadSimulacrumOnlineCache()
    {
        string path = FileManager.GetBaseDataDir() + "simu_online_cache.dat";

        if (!File.Exists(path))
            return string.Empty;

        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
            return string.Empty;
        }
    }
    #endregion

    #region Ship Inventory
    /// <summary>
    /// Saves the build panel's inventory list to a per-ship file named after guid in the mission
    /// inventory directory.
    /// </summary>
    public static void SaveShipInventory(string guid)
    {
        TagList inventoryData = GameSpace.instance.buildPanel.WriteInventoryData();

        TagCompound baseTag = new TagCompound();
        // The list is wrapped in a compound under key "I" so the file uses the same root-compound
        // frame as the other tag files; LoadShipInventory reads the same key.
        baseTag.Add("I", inventoryData);

        MemoryStream ms = new MemoryStream();
        byte[] headerData = new byte[] { (byte)Tag.cTagCompound };
        ms.Write(headerData, 0, 1);

        TagString.WriteString(ms, "root");

        baseTag.writeTag(ms);

        byte[] outArray = ms.ToArray();
        ms.Close();

        string path = FileManager.GetMissionInventoryDir() + guid + ".dat";
        WriteData(outArray, path, false, false);
    }

    /// <summary>
    /// Replaces the build panel's inventory with the one saved under guid; with no file the panel
    /// is left as it is.
    /// </summary>
    public static void LoadShipInventory(string guid)
    {
        string path = FileManager.GetMissionInventoryDir() + guid + ".dat";

        if (!File.Exists(path))
            return;

        try
        {
            byte[] inArray = ReadData(path);
            MemoryStream input = new MemoryStream(inArray);
            byte type = (byte)input.ReadByte();
            // name
            string name = NBT.Tags.TagString.ReadString(input);

            TagCompound baseTag = new TagCompound(input);

            // The file is parsed and the "I" entry cast before anything is cleared, so a failure
            // before this point leaves the current build slots intact.
            TagList inventoryData = (TagList)baseTag["I"];

            // Slots are cleared first so the loaded inventory replaces the current one instead of
            // being merged into it.
            GameSpace.instance.buildPanel.ClearAllBuildSlots();
            GameSpace.instance.buildPanel.ReadInventoryData(inventoryData);

            input.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }
    }
    #endregion

    #region Save / load missions

    /// <summary>
    /// Reports whether a save folder for the mission exists and holds at least one file.
    /// </summary>
    public static bool HasSavedMission( string missionGUID, GameSpace.CATEGORY category, int heapID )
    {
        string saveDataFolderName;
        // Heap missions with a real id use that id as the folder name, otherwise the GUID is used:
        // HEAP with heapID 7 uses folder "7", while HEAP with heapID -1 falls back to missionGUID.
        if (category == GameSpace.CATEGORY.HEAP && heapID >= 0)
            saveDataFolderName = heapID.ToString();
        else
            saveDataFolderName = missionGUID;

        string dir = FileManager.GetSavesDir(saveDataFolderName, category);
        if (Directory.Exists(dir))
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dir);
            // GetFiles with no options lists only files directly in the folder, so an existing
            // folder holding only subfolders counts as having no save.
            return dirInfo.GetFiles().Length > 0;
        }
        else
            return false;
    }

    /// <summary>
    /// The mission identity is derived from the bytes given, so identical files give identical
    /// GUIDs; null gives the fixed string "empty" instead of throwing.
    /// </summary>
    public static string CalculateMissionGUID(byte[] data)
    {
        if (data != null)
            return SimpleMD5.Hash(data);
        else
            return "empty";
    }

    /// <summary>
    /// Hashes the file exactly as stored (compressed, with its length prefix), matching the
    /// calculatedGUID produced by PreLoadMission; File.ReadAllBytes throws if the file is missing.
    /// </summary>
    public static string GetMissionGUIDFromFile(string fileName)
    {
        byte[] inArray = File.ReadAllBytes(fileName);
        return CalculateMissionGUID(inArray);
    }

    /// <summary>
    /// Reads only the header fields of a mission stored as a Unity resource. Here calculatedGUID is
    /// simply the resource name, not a hash of its contents.
    /// </summary>
    public static void PreLoadMissionEmbedded(out int gsw, out int gsh, out string version, out string title, out string desc, out string calculatedGUID, string fileName)
    {
        Stopwatch sw = Stopwatch.StartNew();
        byte[] inArray = ReadDataEmbedded(fileName);
        sw.Stop();
        Debug.Log("Preload Decompress time: " + sw.ElapsedMilliseconds);
        // If the resource could not be read, inArray is null and the byte[] overload falls back to
        // its 100x100 defaults.
        calculatedGUID = fileName;
        PreLoadMission(out gsw, out gsh, out version, out title, out desc, inArray);
    }

    /// <summary>
    /// Reads header fields of a mission file and also derives its GUID from the raw file bytes.
    /// </summary>
    public static void PreLoadMission(out int gsw, out int gsh, out string version, out string title, out string desc, out string calculatedGUID, string fileName)
    {
        // The file is read twice: raw bytes for the GUID, then through ReadData for the
        // decompressed tag tree. This first read is outside any try, so a missing file throws to
        // the caller.
        byte[] inFile = File.ReadAllBytes(fileName);
        calculatedGUID = CalculateMissionGUID(inFile);
        Stopwatch sw = Stopwatch.StartNew();
        byte[] inArray = ReadData(fileName);
        sw.Stop();
        Debug.Log("Preload Decompress time: " + sw.ElapsedMilliseconds);
        PreLoadMission(out gsw, out gsh, out version, out title, out desc, inArray);
    }

    /// <summary>
    /// Parses the tag tree just far enough to read size, title, description and version for a
    /// mission preview, without touching GameSpace.
    /// </summary>
    public static void PreLoadMission(out int gsw, out int gsh, out string version, out string title, out string desc, byte[] data)
    {
        MemoryStream input = null;
        try
        {
            input = new MemoryStream(data);
            byte type = (byte)input.ReadByte();
            // name
            string name = NBT.Tags.TagString.ReadString(input);

            TagCompound baseTag = new TagCompound(input);

            // Width and Height are read without a Contains guard; a failure here or anywhere in
            // the try yields the fallback values in the catch.
            gsw = (int)baseTag["Width"];
            gsh = (int)baseTag["Height"];
            // Missing optional keys get defaults: Title "UNSET", Desc empty, Version "0".
            if (baseTag.Contains("Title"))
                title = (string)baseTag["Title"];
            else
                title = "UNSET";

            if ( baseTag.Contains( "Desc" ) )
                desc = (string)baseTag["Desc"];
            else
                desc = string.Empty;

            if (baseTag.Contains("Version"))
                version = (string)baseTag["Version"];
            else
                version = "0";
        }
        catch (Exception)
        {
            // Fallback when parsing fails, including null data: a 100x100 size with empty strings,
            // so every out parameter is assigned on every path. Note title is empty here rather
            // than "UNSET".
            gsw = 100;
            gsh = 100;
            title = string.Empty;
            desc = string.Empty;
            version = string.Empty;
        }
        finally
        {
            // Closing is wrapped separately so a failure to close cannot replace the values
            // already assigned.
            try
            {
                if (input != null)
                    input.Close();
            }
            catch
            {
            }
        }
    }

	/// <summary>
	/// Loads a mission stored as a Unity resource, timing decompression separately from the state
	/// restore done by LoadMission(byte[]).
	/// </summary>
	public static void LoadMissionEmbedded(string fileName, bool calculateGUID = true)
    {
        Stopwatch sw = Stopwatch.StartNew();
        byte[] inArray = ReadDataEmbedded(fileName);
        sw.Stop();
        Debug.Log("Decompress time: " + sw.ElapsedMilliseconds);
        LoadMission(inArray, calculateGUID);
    }
	
	/// <summary>
	/// Loads a mission file; if ReadData fails it returns null and the byte[] overload returns
	/// without changing state.
	/// </summary>
	public static void LoadMission( string fileName, bool calculateGUID = true )
    {
        Stopwatch sw = Stopwatch.StartNew();
        byte[] inArray = ReadData(fileName);
        sw.Stop();
        Debug.Log("Decompress time: " + sw.ElapsedMilliseconds);
        LoadMission(inArray, calculateGUID);
	}
	
	
	/// <summary>
	/// Applies a decompressed mission tag tree to GameSpace.instance and the scene singletons.
	/// There is no try/catch, so a malformed tree throws to the caller and anything applied before
	/// the failure stays applied.
	/// </summary>
	public static void LoadMission( byte[] data, bool calculateGUID = true )
    {
        // Null comes from a failed ReadData or ReadDataEmbedded; returning here makes a missing or
        // corrupt file a no-op.
        if (data == null)
            return;

        Stopwatch sw = Stopwatch.StartNew();
		MemoryStream input = new MemoryStream(data);
		// Skips the compound type byte and the "root" name written by SaveMission, leaving the
		// stream at the payload.
		byte type = (byte)input.ReadByte();
		// name
		string name = NBT.Tags.TagString.ReadString(input);
		// tag
		TagCompound baseTag = new TagCompound(input);
		
        // GUID
        string validGuid = null;
        string validGuidPostfix = null;
        // GUID and GUIDPostfix are applied only when present; SaveMission omits them in edit mode
        // or when includeGUID is false, so loading such a file keeps the current GameSpace GUID.
        if (baseTag.Contains("GUID"))
            validGuid = (string)baseTag["GUID"];
        if (baseTag.Contains("GUIDPostfix"))
            validGuidPostfix = (string)baseTag["GUIDPostfix"];
        
		// width/height
		int oldWidth = (int)(baseTag["Width"]);
		int oldHeight = (int)(baseTag["Height"]);

		// UpdateCount and CurrentUID are read without a Contains guard, unlike the optional keys
		// below.
		int updateCount = (int)(baseTag["UpdateCount"]);
		int cUID = (int)(baseTag["CurrentUID"]);
        string version = (string)baseTag.TryGet("Version", new TagString("0.00"));
        
        // Assigned only after all required header keys have been read, so a failure in that block
        // leaves GUID unchanged.
        if (validGuid != null)
            GameSpace.instance.GUID = validGuid;
        if (validGuidPostfix != null)
            GameSpace.instance.GUIDPostfix = validGuidPostfix;

        // local tags
        if (baseTag.Contains("randSeed"))
            GameSpace.instance.randSeed = (double)baseTag["randSeed"];
        // hqWaitCount is reset to 0 when absent, whereas most optional keys below leave the
        // previous GameSpace value in place when missing.
        if (baseTag.Contains("hqWaitCount"))
            GameSpace.instance.hqWaitCount = (int)baseTag["hqWaitCount"];
        else
            GameSpace.instance.hqWaitCount = 0;

		GameSpace.instance.updateCount = updateCount;
		GameSpace.instance.currentUID = cUID;
        GameSpace.instance.DEFAULT_MAX_DELTA = (float)baseTag.TryGet("DEF_MAX_DELTA", new TagFloat(0.75f));
		
		// Each optional key below changes its GameSpace field only when present; otherwise the
		// field keeps whatever value it had before the load.
		if (baseTag.Contains("BackgroundImage"))
			GameSpace.instance.backgroundManager.SetBackground((int)(baseTag["BackgroundImage"]));
		if (baseTag.Contains("Energy"))
			GameSpace.instance.energy = (float)(baseTag["Energy"]);
		if (baseTag.Contains("EnemyEnergy"))
			GameSpace.instance.enemyEnergy = (float)(baseTag["EnemyEnergy"]);
		if (baseTag.Contains("Remnant"))
			GameSpace.instance.remnant = (float)(baseTag["Remnant"]);
		if (baseTag.Contains("HarvesterEnergy"))
			GameSpace.instance.harvesterEnergy = (float)(baseTag["HarvesterEnergy"]);		
		if (baseTag.Contains("Phasic"))
			GameSpace.instance.phasic = (int)(baseTag["Phasic"]);
		if (baseTag.Contains("TechGems"))
			GameSpace.instance.techGems = (int)(baseTag["TechGems"]);
		if (baseTag.Contains("AmpGems"))
			GameSpace.instance.ampGems = (int)(baseTag["AmpGems"]);
		// The waiting amp gems queue is rebuilt in saved order. SaveMission writes this key only
		// for a non-empty queue, so saving an empty queue and loading it back keeps the queue
		// GameSpace already had.
		if (baseTag.Contains("AmpGemsWaiting"))
        {
			int[] ampGems = (int[])baseTag["AmpGemsWaiting"];
            GameSpace.instance.ampGemsWaiting = new Queue<int>();
            foreach (int amp in ampGems)
                GameSpace.instance.ampGemsWaiting.Enqueue(amp);
		}
		// Flags are stored as single bytes: 0 reads as false and any other value as true, matching
		// the 1/0 that SaveMission writes.
		if (baseTag.Contains("EnemyDefensiveStruc"))
			GameSpace.instance.enemyDefensiveStruc = ( (byte)(baseTag["EnemyDefensiveStruc"]) == 0 ? false : true );
		if (baseTag.Contains("MaxOmni"))
			GameSpace.instance.maxOmnis = (int)(baseTag["MaxOmni"]);	
		if (baseTag.Contains("HullRateMod"))
			GameSpace.instance.hullRateMod = (float)(baseTag["HullRateMod"]);

        if (baseTag.Contains("BlueEmergentManualRallyPoint"))
            GameSpace.instance.blueEmergentManualRallyPoint = (int)(baseTag["BlueEmergentManualRallyPoint"]);

        // Title and Desc fall back to empty strings rather than keeping earlier values.
        if (baseTag.Contains("Title"))
            GameSpace.instance.title = (string)(baseTag["Title"]);
        else
            GameSpace.instance.title = string.Empty;
        if (baseTag.Contains("Desc"))
            GameSpace.instance.desc = (string)(baseTag["Desc"]);
        else
            GameSpace.instance.desc = string.Empty;

        // GameGoal is stored as its int value and cast back; when absent it resets to
        // DESTROY_ENEMIES.
        if (baseTag.Contains("GameGoal"))
            GameSpace.instance.gameGoal = (GameSpace.GAME_GOAL)(int)(baseTag["GameGoal"]);
        else
            GameSpace.instance.gameGoal = GameSpace.GAME_GOAL.DESTROY_ENEMIES;

        // When absent the mire goal resets to 80.
        if (baseTag.Contains("GameGoalMirePercent"))
            GameSpace.instance.gameGoalMirePercent = (float)(baseTag["GameGoalMirePercent"]);
        else
            GameSpace.instance.gameGoalMirePercent = 80;

        if (baseTag.Contains("MissionStats"))
            GameSpace.instance.missionStats.ReadData(baseTag["MissionStats"]);

        if (baseTag.Contains("CanConfigShips"))
			GameSpace.instance.canConfigShips = ( (byte)(baseTag["CanConfigShips"]) == 0 ? false : true );

        if (baseTag.Contains("CanCreateStruc"))
            GameSpace.instance.canCreateStruc = ((byte)(baseTag["CanCreateStruc"]) == 0 ? false : true);

        if (baseTag.Contains("RequireAllItemCollection"))
            GameSpace.instance.requireAllItemCollection = ((byte)(baseTag["RequireAllItemCollection"]) == 0 ? false : true);

        if (baseTag.Contains("ParticlesOverMiredLand"))
            GameSpace.instance.particlesOverMiredLand = ((byte)(baseTag["ParticlesOverMiredLand"]) == 0 ? false : true);
			
		if (baseTag.Contains("StartRedEmergentHealth"))
			GameSpace.instance.startRedEmergentHealth = (int)(baseTag["StartRedEmergentHealth"]);	
		if (baseTag.Contains("StartBlueEmergentHealth"))
			GameSpace.instance.startBlueEmergentHealth = (int)(baseTag["StartBlueEmergentHealth"]);	
		if (baseTag.Contains("MaxRedEmergentHealth"))
			GameSpace.instance.maxRedEmergentHealth = (int)(baseTag["MaxRedEmergentHealth"]);	
		if (baseTag.Contains("MaxBlueEmergentHealth"))
			GameSpace.instance.maxBlueEmergentHealth = (int)(baseTag["MaxBlueEmergentHealth"]);	
		if (baseTag.Contains("MaxRedEmergents"))
			GameSpace.instance.maxRedEmergents = (int)(baseTag["MaxRedEmergents"]);	
		if (baseTag.Contains("MaxBlueEmergents"))
			GameSpace.instance.maxBlueEmergents = (int)(baseTag["MaxBlueEmergents"]);
		if (baseTag.Contains("RedEmergentRate"))
			GameSpace.instance.redEmergentRate = (float)(baseTag["RedEmergentRate"]);	
		if (baseTag.Contains("BlueEmergentRate"))
			GameSpace.instance.blueEmergentRate = (float)(baseTag["BlueEmergentRate"]);
		
		if (baseTag.Contains("LandEnergyTotal"))
			GameSpace.instance.landEnergyTotal = (float)(baseTag["LandEnergyTotal"]);
		
		// These sub-compounds are cast with "as", so a tag of another type reaches ReadData as
		// null instead of throwing here.
		if (baseTag.Contains("Conversations"))
			GameSpace.instance.conversationsManager.ReadData( baseTag["Conversations"] as TagCompound ); // this has to be before creation of conversation objects
		if (baseTag.Contains("GameEvents"))
			GameEventManager.instance.ReadData( baseTag["GameEvents"] as TagCompound );
		if (baseTag.Contains("CustomImages"))
            GameSpace.instance.customImages.ReadData(baseTag["CustomImages"] as TagCompound);

        if (baseTag.Contains("AllowShipAmp"))
            GameSpace.instance.allowShipAmp = ((byte)(baseTag["AllowShipAmp"]) == 0 ? false : true);

        if (baseTag.Contains("FailOnHQLoss"))
            GameSpace.instance.failOnHQLoss = ((byte)(baseTag["FailOnHQLoss"]) == 0 ? false : true);

        if (baseTag.Contains("HQJumpTime"))
            GameSpace.instance.hqJumpTime = (int)(baseTag["HQJumpTime"]);

        if (baseTag.Contains("ShowSpecialEnding"))
            GameSpace.instance.showSpecialEnding = ((byte)(baseTag["ShowSpecialEnding"]) == 0 ? false : true);

        if (baseTag.Contains("TechAvailable"))
        {
			byte[] techAvailable = (byte[])baseTag["TechAvailable"];
			// Copies only as many entries as both arrays hold: with 40 saved and 45 current,
			// entries 40 to 44 keep their prior values; with 50 saved and 45 current, the last 5
			// saved values are ignored.
			int techCount = Math.Min(techAvailable.Length, GameSpace.instance.techAvailable.Length);
			for (int i = 0; i < techCount; ++i)
				GameSpace.instance.techAvailable[i] = (techAvailable[i] == 0 ? false : true);
		}

        if (baseTag.Contains("GlobalHeap"))
        {
            TagCompound globalHeapTag = baseTag["GlobalHeap"] as TagCompound;
            // Each saved entry is deserialized into a new CrplCore.Data and stored by key; nothing
            // here clears the heap first, so keys absent from the file remain.
            foreach (KeyValuePair<string, Tag> keyValue in globalHeapTag)
            {
                CrplCore.Data newData = new CrplCore.Data();
                newData.Deserialize(keyValue.Value);
                GameSpace.instance.globalHeap[keyValue.Key] = newData;
            }
        }
		
		// Fixed restore order: upgrades, scripts and the grid-like layers come before any objects,
		// then units and structures, particles, bonds and modules are created and registered by
		// UID.
		LoadUpgrades(baseTag);
        LoadScripts(baseTag);
		LoadFields(baseTag);
		LoadPlasma(baseTag);
		LoadLand(baseTag);
		LoadStruc(baseTag);
		LoadUnits(baseTag);
		LoadStructures(baseTag);
		LoadParticles(baseTag);
		LoadBonds(baseTag);
		LoadModules(baseTag);
		// Late passes run only after all units and particles exist, so references between them can
		// be resolved through the UID tables.
		LoadParticlesLate();
		LoadUnitsLate();
		// Command modules refresh their range indicators once every module has been loaded.
		foreach (CommandModule c in GameSpace.instance.commandModules)
			c.RefreshModuleRangeIndicatorsOnLoad();
		// Only finished mines have their pack source hooked up; mines still being built are
		// skipped. Land relays are hooked up whenever they have a pack source.
		foreach (EnergyMine mine in GameSpace.instance.energyMines)
        {
            if ( !mine.isBuilding )
                mine.packSource.HookUp();
        }
		foreach (LandEnergyMine mine in GameSpace.instance.landEnergyMines)
        {
            if ( !mine.isBuilding )
                mine.packSource.HookUp();
        }
		foreach (LandRelay mine in GameSpace.instance.landRelays)
        {
            if (mine.packSource != null)
                mine.packSource.HookUp();
        }
		// Packs, phasics and land collection effect packs are restored after the pack sources
		// above are hooked up.
		LoadPacks(baseTag);
        LoadPhasics( baseTag );
		LoadLandCollectionEffectPacks(baseTag);
		LoadBuildPanel(baseTag);
		// The UID tables are needed only during loading; they are cleared once every late lookup
		// has run.
		GameSpace.instance.ClearUnitUIDTable();
		Particles.instance.ClearParticleUIDTableLoad();
        GameSpace.instance.ClearModuleUIDTable();
		// Particle and bond meshes are rebuilt once from the final loaded state.
		Particles.instance.UpdateMesh();
		Bonds.instance.UpdateMesh();

		// Unpersist time covers parsing and applying the tree, but not decompression, which the
		// callers time.
		input.Close();
        sw.Stop();
        Debug.Log("Unpersist time: " + sw.ElapsedMilliseconds);
	}
	
	
	/// <summary>
	/// Collects the current mission into one TagCompound and writes it framed and compressed to
	/// fileName through WriteData. Keys written here are the ones LoadMission looks for.
	/// </summary>
	public static void SaveMission( string fileName, bool includeGUID = true )
    {
        Stopwatch sw = Stopwatch.StartNew();
		TagCompound baseTag = new TagCompound();
        // GUID
        if (includeGUID && GameSpace.editMode == false) // only save/use guid when not in edit mode!
        {
            // GUIDPostfix is written only when set, and only together with the GUID.
            baseTag.Add("GUID", new TagString(GameSpace.instance.GUID));
            if (GameSpace.instance.GUIDPostfix != null)
                baseTag.Add("GUIDPostfix", new TagString(GameSpace.instance.GUIDPostfix));
        }
		// local tags
        baseTag.Add("randSeed", new TagDouble(GameSpace.instance.randSeed));
        // Scalar globals follow; their key names must match LoadMission exactly, since loading
        // looks them up by name.
        baseTag.Add("hqWaitCount", new TagInt(GameSpace.instance.hqWaitCount));
		// save width/height
		baseTag.Add ("Width", new TagInt(GameSpace.GAMESPACE_WIDTH));
		// Width and Height come from the static gamespace size constants, not from the instance.
		baseTag.Add ("Height", new TagInt(GameSpace.GAMESPACE_HEIGHT));
		baseTag.Add ("UpdateCount", new TagInt(GameSpace.instance.updateCount));
		baseTag.Add ("CurrentUID", new TagInt(GameSpace.instance.currentUID));
		// Version records the running game's version; PreLoadMission reports it for previews.
		baseTag.Add("Version", new TagString(GameSpace.GAME_VERSION));
        baseTag.Add("DEF_MAX_DELTA", new TagFloat(GameSpace.instance.DEFAULT_MAX_DELTA));
        baseTag.Add("BackgroundImage", new TagInt(GameSpace.instance.backgroundManager.selectedBackground));
		baseTag.Add ("Energy", new TagFloat(GameSpace.instance.energy));
		baseTag.Add ("EnemyEnergy", new TagFloat(GameSpace.instance.enemyEnergy));
		baseTag.Add ("Remnant", new TagFloat(GameSpace.instance.remnant));
		baseTag.Add ("HarvesterEnergy", new TagFloat(GameSpace.instance.harvesterEnergy));
		baseTag.Add ("Phasic", new TagInt(GameSpace.instance.phasic));
		baseTag.Add ("TechGems", new TagInt(GameSpace.instance.techGems));
		baseTag.Add ("AmpGems", new TagInt(GameSpace.instance.ampGems));
        // The queue is written only when non-empty, copied in dequeue order into an int array.
        if ( GameSpace.instance.ampGemsWaiting.Count > 0 )
        {
            int[] ampGems = new int[GameSpace.instance.ampGemsWaiting.Count];
            int count = 0;
            foreach (int amp in GameSpace.instance.ampGemsWaiting)
                ampGems[count++] = amp;
            baseTag.Add("AmpGemsWaiting", new TagIntArray(ampGems));
        }
		// Booleans are stored as one byte each, 1 for true and 0 for false.
		baseTag.Add ("EnemyDefensiveStruc", new TagByte((byte)(GameSpace.instance.enemyDefensiveStruc ? 1 : 0)));
		baseTag.Add ("MaxOmni", new TagInt(GameSpace.instance.maxOmnis));
        baseTag.Add("BlueEmergentManualRallyPoint", new TagInt(GameSpace.instance.blueEmergentManualRallyPoint));
		baseTag.Add("HullRateMod", new TagFloat(GameSpace.instance.hullRateMod));
		baseTag.Add ("Title", new TagString(GameSpace.instance.title));
		baseTag.Add ("Desc", new TagString(GameSpace.instance.desc));
        baseTag.Add("GameGoal", new TagInt((int)GameSpace.instance.gameGoal));
        baseTag.Add("GameGoalMirePercent", new TagFloat(GameSpace.instance.gameGoalMirePercent));
        baseTag.Add("MissionStats", GameSpace.instance.missionStats.WriteData());
		baseTag.Add ("CanConfigShips", new TagByte((byte)(GameSpace.instance.canConfigShips ? 1 : 0)));
        baseTag.Add("CanCreateStruc", new TagByte((byte)(GameSpace.instance.canCreateStruc ? 1 : 0)));
        baseTag.Add("RequireAllItemCollection", new TagByte((byte)(GameSpace.instance.requireAllItemCollection ? 1 : 0)));
        baseTag.Add("ParticlesOverMiredLand", new TagByte((byte)(GameSpace.instance.particlesOverMiredLand ? 1 : 0)));
		baseTag.Add ("StartRedEmergentHealth", new TagInt(GameSpace.instance.startRedEmergentHealth));
		baseTag.Add ("StartBlueEmergentHealth", new TagInt(GameSpace.instance.startBlueEmergentHealth));
		baseTag.Add ("MaxRedEmergentHealth", new TagInt(GameSpace.instance.maxRedEmergentHealth));
		baseTag.Add ("MaxBlueEmergentHealth", new TagInt(GameSpace.instance.maxBlueEmergentHealth));
		baseTag.Add ("MaxRedEmergents", new TagInt(GameSpace.instance.maxRedEmergents));
		baseTag.Add ("MaxBlueEmergents", new TagInt(GameSpace.instance.maxBlueEmergents));
		baseTag.Add ("RedEmergentRate", new TagFloat(GameSpace.instance.redEmergentRate));
		baseTag.Add ("BlueEmergentRate", new TagFloat(GameSpace.instance.blueEmergentRate));
		baseTag.Add ("LandEnergyTotal", new TagFloat(GameSpace.instance.landEnergyTotal));
		baseTag.Add ("Conversations", GameSpace.instance.conversationsManager.WriteData());
        baseTag.Add("GameEvents", GameEventManager.instance.WriteData());
        baseTag.Add("CustomImages", GameSpace.instance.customImages.WriteData());
		// The tech flags become one byte per entry; the array is added under TechAvailable further
		// down.
		byte[] techAvailable = new byte[GameSpace.instance.techAvailable.Length];
		for (int i = 0; i < GameSpace.instance.techAvailable.Length; ++i)
			techAvailable[i] = (GameSpace.instance.techAvailable[i] == false ? (byte)0 : (byte)1);
		baseTag.Add ("AllowShipAmp", new TagByte((byte)(GameSpace.instance.allowShipAmp ? 1 : 0)));
        // FailOnHQLoss is written only when true, so on load its absence leaves the current
        // GameSpace value in place.
        if ( GameSpace.instance.failOnHQLoss )
		    baseTag.Add ("FailOnHQLoss", new TagByte((byte)(GameSpace.instance.failOnHQLoss ? 1 : 0)));
		// A negative HQJumpTime is not written at all; on load the field then keeps its current
		// value.
		if ( GameSpace.instance.hqJumpTime >= 0 )
			baseTag.Add ("HQJumpTime", new TagInt(GameSpace.instance.hqJumpTime));
        // ShowSpecialEnding is written only when true, like FailOnHQLoss.
        if ( GameSpace.instance.showSpecialEnding )
            baseTag.Add("ShowSpecialEnding", new TagByte((byte)(GameSpace.instance.showSpecialEnding ? 1 : 0)));
        baseTag.Add("TechAvailable", new TagByteArray(techAvailable));

        // GlobalHeap is written only when the heap has entries; each value is serialized under its
        // own key.
        if (GameSpace.instance.globalHeap.Count > 0)
        {
            TagCompound heapTag = new TagCompound();
            foreach (KeyValuePair<string, CrplCore.Data> keyValue in GameSpace.instance.globalHeap)
                heapTag.Add(keyValue.Key, keyValue.Value.Serialize());
            baseTag.Add("GlobalHeap", heapTag);
        }
		
		// Subsystems add their own keys to baseTag; this order differs from LoadMission's, which
		// does not matter because loading looks keys up by name.
		SaveUpgrades(baseTag);
		SaveFields(baseTag);
		SavePlasma(baseTag);
		SaveLand(baseTag);
		SaveStruc(baseTag);
        SaveUnits(baseTag);
		SaveStructures(baseTag);
		SaveParticles(baseTag);
		SaveBonds(baseTag);
		SaveModules(baseTag);
		SavePacks(baseTag);
		SavePhasics(baseTag);
		SaveLandCollectionEffectPacks(baseTag);
		SaveBuildPanel(baseTag);
        SaveScripts(baseTag);

		// Builds the same frame that LoadMission and PreLoadMission skip over: compound type byte,
		// name "root", payload.
		MemoryStream ms = new MemoryStream();
		byte[] headerData = new byte[]{(byte)Tag.cTagCompound};
		ms.Write(headerData, 0, 1);
		
		TagString.WriteString(ms, "root");
		
		baseTag.writeTag(ms);

        // Persist Time covers gathering and serializing; the timer restarts to measure compression
        // and the file write separately.
        sw.Stop();
        Debug.Log("Persist Time: " + sw.ElapsedMilliseconds);
        sw = Stopwatch.StartNew();

        byte[] outArray = ms.ToArray();
	    ms.Close();
	    
		// WriteData logs and swallows any I/O error, so SaveMission does not report a failed save.
		WriteData(outArray, fileName, false, false);

        sw.Stop();
        Debug.Log("Compress time: " + sw.ElapsedMilliseconds);
	}

    /// <summary>
    /// Stores the script manager's data under "scripts"; LoadScripts restores it only if the key
    /// exists.
    /// </summary>
    static void SaveScripts(TagCompound baseTag)
    {
        baseTag.Add("scripts", GameSpace.instance.scriptManager.WriteData());
    }

    static void LoadScripts(TagCompound baseTag)
    {
        if (baseTag.Contains("scripts"))
            GameSpace.instance.scriptManager.ReadData(baseTag["scripts"]);
    }

	/// <summary>
	/// The upgrade manager writes its own keys straight into baseTag rather than under one sub-tag;
	/// fields, plasma, land and the two struc layers below do the same.
	/// </summary>
	static void SaveUpgrades(TagCompound baseTag)
    {
		GameSpace.instance.upgradeManager.WriteData(baseTag);
	}
	
	/// <summary>
	/// Reads the keys that upgradeManager.WriteData put into the same root compound.
	/// </summary>
	static void LoadUpgrades(TagCompound baseTag)
    {
		GameSpace.instance.upgradeManager.ReadData(baseTag);
	}


    static void SaveFields(TagCompound baseTag)
    {
        GameSpace.instance.fields.WriteData(baseTag);
    }

    static void LoadFields(TagCompound baseTag)
    {
        GameSpace.instance.fields.ReadData(baseTag);
    }


	static void SavePlasma(TagCompound baseTag)
    {
		GameSpace.instance.plasma.WriteData(baseTag);
	}

	static void LoadPlasma(TagCompound baseTag)
    {
		GameSpace.instance.plasma.ReadData(baseTag);
	}
	
	
	static void SaveLand(TagCompound baseTag)
    {
		GameSpace.instance.land.WriteData(baseTag);
	}

	static void LoadLand(TagCompound baseTag)
    {
		GameSpace.instance.land.ReadData(baseTag);
	}
	
	
	/// <summary>
	/// Red is written before blue, and LoadStruc reads them in the same order.
	/// </summary>
	static void SaveStruc(TagCompound baseTag)
    {
		GameSpace.instance.redStruc.WriteData(baseTag);
		GameSpace.instance.blueStruc.WriteData(baseTag);
	}

	static void LoadStruc(TagCompound baseTag)
    {
		GameSpace.instance.redStruc.ReadData(baseTag);
		GameSpace.instance.blueStruc.ReadData(baseTag);
	}
	
	
	/// <summary>
	/// Saves live non-structure units; StructureManager instances are written separately by
	/// SaveStructures.
	/// </summary>
	static void SaveUnits(TagCompound baseTag)
    {
		TagList units = new TagList(Tag.cTagCompound);
		foreach (UnitManager unit in GameSpace.instance.units)
        {
			// Dead units are dropped, so they do not come back on load.
			if (unit.dead)
				continue;
			if (unit is StructureManager)
				continue;
			TagCompound unitTag = unit.WriteData();
			units.Add(unitTag);
		}
		baseTag.Add("Units", units);
	}
	
	/// <summary>
	/// Recreates each saved unit from its type name, restores its fields and registers it by UID
	/// for LoadUnitsLate.
	/// </summary>
	static void LoadUnits(TagCompound baseTag)
    {
		TagList units = (TagList)(baseTag["Units"]);
		foreach (TagCompound unitTag in units)
        {
			// "n" holds the name that UnitManager.CreateUnit uses to pick what to build.
			string unitName = (string)unitTag["n"];
			UnitManager unit = UnitManager.CreateUnit(unitName);
            // An unknown name is logged and skipped; its UID is never registered, so late lookups
            // for it find nothing.
            if (unit == null)
            {
                Debug.Log("Trying to load unit " + unitName + " but can't create!");
                continue;
            }
			// Fields are read before the unit joins the list and UID table, so the UID used for
			// registration is the saved one.
			unit.ReadData(unitTag);
			GameSpace.instance.units.Add(unit);
			// put this into a table so we can find it for late loading
			GameSpace.instance.SetUnitByUID(unit.UID, unit);
		}
	}
	static void LoadUnitsLate()
    {
		// late load.. needed to prevent null units when establishing shared attachments.
		// Artillery can try to attach to things, and they may not have been made yet
        UnitManager[] tempUnitAy = new UnitManager[GameSpace.instance.units.Count];
		// Iterating a copy means units added to or removed from the live list during ReadDataLate
		// do not disturb this loop.
		GameSpace.instance.units.CopyTo(tempUnitAy);
        foreach (UnitManager unit in tempUnitAy)
        	unit.ReadDataLate();
	}
	
	
	/// <summary>
	/// Writes every StructureManager in the unit list under "Structures"; LoadUnits and
	/// LoadStructures both add into the same units list.
	/// </summary>
	static void SaveStructures(TagCompound baseTag)
    {
		TagList structures = new TagList(Tag.cTagCompound);
		foreach (UnitManager unit in GameSpace.instance.units)
        {
			if (!(unit is StructureManager))
				continue;
			TagCompound unitTag = unit.WriteData();
			structures.Add(unitTag);
		}
		baseTag.Add("Structures", structures);
	}
	
	static void LoadStructures(TagCompound baseTag)
	{
		TagList structures = (TagList)(baseTag["Structures"]);
		foreach (TagCompound structTag in structures)
		{
			string unitName = (string)structTag["n"];
			UnitManager unit = UnitManager.CreateUnit(unitName);
            if (unit == null)
            {
                Debug.Log("Trying to load structure " + unitName + " but can't create!");
                continue;
            }
			unit.ReadData(structTag);
			GameSpace.instance.units.Add(unit);
			GameSpace.instance.SetUnitByUID(unit.UID, unit);
		}
	}
	
	
	/// <summary>
	/// Saves live particles plus the particle UID counter.
	/// </summary>
	static void SaveParticles(TagCompound baseTag)
    {
        TagList particles = new TagList(Tag.cTagCompound);
		foreach (Particle p in GameSpace.instance.particles.particles)
        {
			// Dead particles are skipped; SaveBonds relies on this by skipping bonds that touch a
			// dead particle.
			if (p.dead)
				continue;
			TagCompound ptag = p.WriteData();
			particles.Add(ptag);
		}
		baseTag.Add("Particles", particles);
		// LoadParticles restores particles.currentUID from this key when it is present.
		baseTag.Add("ParticlesCUID", new TagInt(GameSpace.instance.particles.currentUID));
	}
	
	/// <summary>
	/// Creates each particle from its tag, restores it and registers its UID so LoadParticlesLate
	/// and the bond loader can refer to it.
	/// </summary>
	static void LoadParticles(TagCompound baseTag)
    {
		TagList particles = (TagList)(baseTag["Particles"]);
		foreach (Tag ptag in particles)
        {
			// CreateParticleFromLoad and ReadData both receive the same tag; creation comes first
			// so ReadData has an instance to fill.
			Particle p = Particles.instance.CreateParticleFromLoad(ptag);
			p.ReadData(ptag);
			Particles.instance.SetParticleByUIDLoad(p.UID, p);
		}
        if (baseTag.Contains("ParticlesCUID"))
            GameSpace.instance.particles.currentUID = (int)(baseTag["ParticlesCUID"]);
	}
	
	/// <summary>
	/// Runs after units, structures, bonds and modules exist, so late particle references can be
	/// resolved.
	/// </summary>
	static void LoadParticlesLate()
    {
		foreach (Particle p in GameSpace.instance.particles.particles)
			p.ReadDataLate();
	}

	/// <summary>
	/// Saves live bonds whose two endpoint particles are also alive, plus the bond UID counter.
	/// </summary>
	static void SaveBonds(TagCompound baseTag)
    {
		TagList bonds = new TagList(Tag.cTagCompound);
		foreach (Bond b in GameSpace.instance.bonds.bonds)
        {
			if (b.dead)
				continue;
			// A bond to a dead particle would point at a particle that SaveParticles did not
			// write, so such bonds are left out.
			if (b.p1.dead || b.p2.dead)
				continue;
			TagCompound btag = b.WriteData();
			bonds.Add(btag);
		}
		baseTag.Add("Bonds", bonds);
		baseTag.Add("BondsCUID", new TagInt(GameSpace.instance.bonds.currentUID));
	}
	
	/// <summary>
	/// Runs after LoadParticles so bond creation can find its particles; bonds that
	/// CreateBondFromLoad cannot build come back null and are skipped.
	/// </summary>
	static void LoadBonds(TagCompound baseTag)
    {
		TagList bonds = (TagList)(baseTag["Bonds"]);
		foreach (Tag btag in bonds)
        {
			Bond b = Bonds.instance.CreateBondFromLoad(btag);
			if (b == null)
				continue;
			b.ReadData(btag);
		}
		if (baseTag.Contains("BondsCUID"))
			GameSpace.instance.bonds.currentUID = (int)(baseTag["BondsCUID"]);
	}
	
	
	/// <summary>
	/// Writes two separate lists, "Packs" and "LandPacks"; every pack is written, with no dead
	/// check.
	/// </summary>
	static void SavePacks(TagCompound baseTag)
    {
		TagList packList = new TagList(Tag.cTagCompound);
		foreach (Pack pack in GameSpace.instance.packs)
        {
			TagCompound packTag = pack.WriteData();
			packList.Add(packTag);
		}
		baseTag.Add("Packs", packList);

        TagList packList2 = new TagList(Tag.cTagCompound);
        foreach (LandPack pack in GameSpace.instance.landPacks)
        {
            TagCompound packTag = pack.WriteData();
            packList2.Add(packTag);
        }
        baseTag.Add("LandPacks", packList2);
	}


	/// <summary>
	/// "Packs" is read without a guard, while "LandPacks" is optional. Each pack object comes from
	/// GetPackForLoad and is then filled from its tag.
	/// </summary>
	static void LoadPacks(TagCompound baseTag)
    {
		TagList packList = (TagList)(baseTag["Packs"]);
		foreach (Tag packTag in packList)
        {
			Pack pack = Pack.GetPackForLoad();
			pack.ReadData(packTag);
		}
        if (baseTag.Contains("LandPacks"))
        {
            TagList packList2 = (TagList)(baseTag["LandPacks"]);
            foreach (Tag packTag in packList2)
            {
                LandPack pack = LandPack.GetPackForLoad();
                pack.ReadData(packTag);
            }
        }
	}


    /// <summary>
    /// Every phasic is written under "Phasics"; LoadPhasics treats the key as optional.
    /// </summary>
    static void SavePhasics(TagCompound baseTag)
    {
        TagList phasics = new TagList(Tag.cTagCompound);
        foreach (Phasic phasic in GameSpace.instance.phasics)
        {
            TagCompound phasicPackTag = phasic.WriteData();
            phasics.Add(phasicPackTag);
        }
        baseTag.Add("Phasics", phasics);
    }


    /// <summary>
    /// Without a "Phasics" key nothing is loaded and existing phasics are left alone.
    /// </summary>
    static void LoadPhasics(TagCompound baseTag)
    {
        if (baseTag.Contains("Phasics"))
        {
            TagList packList = (TagList)(baseTag["Phasics"]);
            foreach (Tag packTag in packList)
            {
                Phasic pack = Phasic.GetPhasicForLoad();
                pack.ReadData(packTag);
            }
        }
    }


	/// <summary>
	/// Every land collection effect pack is written under "LCEPacks", which the loader treats as
	/// optional.
	/// </summary>
	static void SaveLandCollectionEffectPacks(TagCompound baseTag)
    {
		TagList packList = new TagList(Tag.cTagCompound);
		foreach (LandCollectionEffectPack pack in GameSpace.instance.landCollectionEffectPacks)
        {
			TagCompound packTag = pack.WriteData();
			packList.Add(packTag);
		}
		baseTag.Add("LCEPacks", packList);
	}


	/// <summary>
	/// Without "LCEPacks" nothing is loaded; otherwise each pack comes from GetPackForLoad and is
	/// filled from its tag.
	/// </summary>
	static void LoadLandCollectionEffectPacks(TagCompound baseTag)
    {
		if (baseTag.Contains("LCEPacks"))
        {
			TagList packList = (TagList)(baseTag["LCEPacks"]);
			foreach (Tag packTag in packList)
            {
				LandCollectionEffectPack pack = LandCollectionEffectPack.GetPackForLoad();
				pack.ReadData(packTag);
			}
		}
	}
	
	
	/// <summary>
	/// Every module is written under "Modules", command modules and others together in list order.
	/// </summary>
	static void SaveModules(TagCompound baseTag)
    {
		TagList modules = new TagList(Tag.cTagCompound);
		foreach (Module m in GameSpace.instance.modules)
        {
			TagCompound mtag = m.WriteData();
			modules.Add(mtag);
		}
		baseTag.Add("Modules", modules);
	}
	
	/// <summary>
	/// Loads modules in two passes over the same list: command modules first, then the rest, so
	/// each non-command module can find its command module by UID. For a saved order [weapon with
	/// cm=12, command with U=12], the first pass registers UID 12 and the second pass resolves the
	/// weapon against it.
	/// </summary>
	static void LoadModules(TagCompound baseTag)
    {
		TagList modules = (TagList)(baseTag["Modules"]);
		foreach (TagCompound t in modules)
        {
			string moduleName = (string)(t["n"]);
			if (moduleName != ShipPlan.ModuleType.COMMAND.ToString())
				continue;
			LoadModuleSelective(t, moduleName, true);
		}
		foreach (TagCompound t in modules)
        {
			string moduleName = (string)(t["n"]);
			if (moduleName == ShipPlan.ModuleType.COMMAND.ToString())
				continue;
			LoadModuleSelective(t, moduleName, false);
		}
	}
	
	/// <summary>
	/// Creates one module from its tag. A command module rebuilds its ship plan and world
	/// transform; any other module attaches to an already loaded command module at its grid
	/// position.
	/// </summary>
	static void LoadModuleSelective(TagCompound t, string moduleName, bool command)
    {
		// An unknown module name is logged and the tag skipped; a skipped command module leaves
		// its dependants unresolved.
		GameObject go = Module.CreateModule(moduleName);
        if (go == null)
        {
            Debug.Log("Trying to load module " + moduleName + " but can't create!");
            return;
        }
			
		Module m = go.GetComponent<Module>();
		ShipPlan sp = null;
		TagCompound spTag = null;
		// Only command tags carry the ship plan ("sp"): its name picks the plan, the hull is read
		// first, and command module position and custom textures are optional keys.
		if (command)
        {
			spTag = (TagCompound)(t["sp"]);
			string spName = (string)(spTag["n"]);
			// create ship plan, save info to module
			sp = ShipPlan.CreateShipPlan(spName);
			sp.ReadHullPlan(spTag);
			
			if (spTag.Contains("cmx"))
				sp.commandModuleX = (int)(spTag["cmx"]);
			if (spTag.Contains("cmy"))
				sp.commandModuleY = (int)(spTag["cmy"]);
			if (spTag.Contains("ct"))
				sp.customTexture = (byte[])spTag["ct"];
			if (spTag.Contains("cbmt"))
				sp.customBumpMapTexture = (byte[])spTag["cbmt"];
		}
		
		// Grid position, enemy flag (0 means false) and UID are read for every module kind.
		int moduleX = (int)(t["ax"]);
		int moduleY = (int)(t["ay"]);
		bool moduleEnemy = ((byte)(t["e"])==0?false:true);
		int moduleUID = (int)(t["U"]);
		
		if (command)
        {
			// Only command modules restore a world position and rotation; the others get theirs
			// from Init on the plan.
			go.transform.position = (Vector3)(t["p"]);
			go.transform.rotation = (Quaternion)(t["r"]);
			(m as CommandModule).CommandModuleInit(sp, moduleEnemy);
			GameSpace.instance.SetModuleByUID(moduleUID, m);
		}
		else
        {
			// has command module
			int cmUID = (int)(t["cm"]);
			// look it up
			Module cm = GameSpace.instance.GetModuleByUID(cmUID);
			// A missing command module is only logged: the module is neither initialized nor
			// registered.
			if (cm == null)
            {
				Debug.Log("Null CommandModule when looking it up for the load of " + m.ToString());
			}
			else if (!cm.shipPlan.ContainsModulePlan(moduleName, moduleX, moduleY))
            {
                // Module no longer exists in the shipplan
                m.DestroyModule(true);
            }
			else
            {
				// The module joins the command module's plan at (moduleX, moduleY), then takes the
				// saved enemy flag and UID.
				m.Init((cm as CommandModule).shipPlan, moduleX, moduleY);
				m.enemy = moduleEnemy;
				
				GameSpace.instance.SetModuleByUID(moduleUID, m);
			}
		}
		// The full ship plan data is read only after CommandModuleInit has bound the plan to the
		// module, followed by PostLoadInit.
		if (command)
        {
			sp.ReadData(spTag);
			(m as CommandModule).PostLoadInit();
		}
		// The module's own saved fields are read last, for every module that was created.
		m.ReadData(t);
	}
	
	/// <summary>
	/// The build panel writes its state under "BuildPanel", which LoadBuildPanel reads without a
	/// guard.
	/// </summary>
	static void SaveBuildPanel(TagCompound baseTag)
    {
		baseTag.Add("BuildPanel", GameSpace.instance.buildPanel.WriteData());
	}


	static void LoadBuildPanel(TagCompound baseTag)
    {
		GameSpace.instance.buildPanel.ReadData(baseTag["BuildPanel"]);
	}

    /// <summary>
    /// Reads a length-prefixed GZip blob from a Unity resource and returns the decompressed bytes,
    /// or null if anything fails.
    /// </summary>
    public static byte[] ReadDataEmbedded(string dataName)
    {
        // Resources.Load returns null for an unknown name; the "as" cast also gives null for a
        // non-text asset, and the next step then throws into the catch.
        TextAsset dataAsset = Resources.Load(dataName) as TextAsset;

        MemoryStream file = null;
        byte[] inArray = null;
        try
        {
            file = new MemoryStream(dataAsset.bytes);
            BinaryReader reader = new BinaryReader(file);
            // The first four bytes are the uncompressed length as a little-endian Int32, as
            // WriteData writes it.
            int length = reader.ReadInt32();
            // The GZip stream continues on the same underlying stream, right after the length
            // prefix.
            GZipInputStream inStream = new GZipInputStream(file);
            // A corrupt prefix makes this allocation fail (a negative length throws), which the
            // catch turns into a null result.
            inArray = new byte[length];
            int got = 0, n;
            while (got < length && (n = inStream.Read(inArray, got, length - got)) > 0) got += n;
            // Read may return fewer bytes than asked, so the loop keeps reading until length bytes
            // arrive or the stream ends: for length 1000, reads of 600 then 400 give got = 1000.
            // If the stream ends early, the remaining bytes stay zero.
            inStream.Close();
        }
        catch (Exception e)
        {
            // Only the message is logged; inArray stays null unless the allocation succeeded, so a
            // failure after allocation still returns the partly filled array.
            Debug.Log(e.Message);
        }
        finally
        {
            if (file != null)
            {
                try
                {
                    file.Close();
                }
                catch
                {
                }
            }
        }
        return inArray;
    }
	
	/// <summary>
	/// File counterpart of ReadDataEmbedded with the same length-prefix and GZip format; returns
	/// null when the file cannot be opened or parsed.
	/// </summary>
	public static byte[] ReadData(string dataName)
    {
		byte[] inArray = null;
		FileStream file = null;
		int got = 0, n;
		try
        {
			// Opening a missing file throws into the catch, which logs it; callers then see null.
			file = new FileStream( dataName, FileMode.Open, FileAccess.Read );
			BinaryReader reader = new BinaryReader(file);
			int length = reader.ReadInt32();

            GZipInputStream inStream = new GZipInputStream(file);
            // The buffer is sized from the stored length, so the prefix must match the real
            // decompressed size.
            inArray = new byte[length];
            while (got < length && (n = inStream.Read(inArray, got, length - got)) > 0) got += n;
            inStream.Close();
		}
		catch (Exception e)
        {
            // Errors are logged, not rethrown; callers must check for null.
            Debug.Log(e.Message);
		}
		finally
        {
			if (file != null)
            {
				try
                {
					file.Close();
				}
				catch
                {
				}
			}
		}
        if (inArray != null)
			return inArray;
		return null;
	}

    /// <summary>
    /// Convenience overload that passes encrypt as false.
    /// </summary>
    static public void WriteData(byte[] data, string dataName, bool compress = true)
    {
        WriteData(data, dataName, compress, false);
    }
	
	/// <summary>
	/// Writes data to dataName as a 4-byte length followed by a GZip stream, replacing any existing
	/// file. Errors are logged and swallowed, so callers get no failure signal.
	/// </summary>
	static public void WriteData( byte[] data, string dataName , bool compress, bool encrypt)
    {
		byte[] outArray = data;
		
		FileStream outFile = null;
		try
        {
            // does subfolder structure exist?
            string path = System.IO.Path.GetDirectoryName(dataName);
            // Creates the parent folder chain if it is missing; this is a no-op when it already
            // exists.
            System.IO.Directory.CreateDirectory(path);

            // FileMode.Create truncates an existing file, so a failure partway through leaves a
            // damaged file rather than the old one.
            outFile = new FileStream(dataName, FileMode.Create, FileAccess.Write);
			BinaryWriter outWriter = new BinaryWriter(outFile);
			// BinaryWriter writes the Int32 length as four little-endian bytes, which ReadData
			// reads back with ReadInt32.
			outWriter.Write(outArray.Length);
			GZipOutputStream gzStream = new GZipOutputStream(outFile);
			// Level 5 is a middle setting on GZip's 0 to 9 scale, balancing speed and size.
			gzStream.SetLevel(5);
			gzStream.Write(outArray, 0, outArray.Length);
			// Closing the GZip stream flushes the compressed trailer; without it the file could
			// not be fully decompressed.
			gzStream.Close();
		}
		catch (Exception e)
        {
            // The file name is logged first so the message and stack trace can be tied to the
            // failed file.
            Debug.Log(dataName);
			Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
		}
		finally
        {
			if (outFile != null)
            {
				try
                {
					outFile.Close();
				}
				catch
                {
				}
			}
		}
	}
    #endregion
}
