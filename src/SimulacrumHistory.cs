/*
 * Keeps a process-wide record of played simulacrum missions, keyed by mission code, holding each
 * one's display name, last-played time and uploaded flag. The first read through GetAllData or
 * GetData calls SaveGameManager.LoadSimulacrumHistory, and every public setter writes back through
 * SaveGameManager.SaveSimulacrumHistory. ReadData and WriteData convert the whole table to and
 * from an NBT compound holding a list under the key "shd", with one compound per record.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;
using System;
using NBT;

public class SimulacrumHistory
{
    /// <summary>
    /// Shared static table in which each mission code maps to exactly one record.
    /// </summary>
    private static Dictionary<string, SimulacrumHistoryData> data = new Dictionary<string, SimulacrumHistoryData>();
    private static bool initialized = false;

    public static Dictionary<string, SimulacrumHistoryData> GetAllData()
    {
        // The load runs only while initialized is false, and the flag is set after the call
        // returns, so later reads reuse whatever the table then holds.
        if (!initialized)
        {
            SaveGameManager.LoadSimulacrumHistory();
            initialized = true;
        }
        return data;
    }

    public static List<SimulacrumHistoryData> GetOrderedData(int sort = 0)
    {
        Dictionary<string, SimulacrumHistoryData> all = GetAllData();
        if (all.Count > 0)
        {
            SimulacrumHistoryData[] ordered = new SimulacrumHistoryData[all.Count];
            all.Values.CopyTo(ordered, 0);
            //0=sort by last played
            if (sort == 0)
            {
                // Sorts newest first, since a larger lastPlayed sorts earlier: ticks 500 and 300
                // give the order 500, 300. Any sort value other than 0 keeps the dictionary's
                // enumeration order.
                System.Array.Sort(ordered, (SimulacrumHistoryData f1, SimulacrumHistoryData f2) =>
                {
                    if (f1.lastPlayed < f2.lastPlayed)
                        return 1;
                    else if (f1.lastPlayed == f2.lastPlayed)
                        return 0;
                    else
                        return -1;
                });
            }

            return new List<SimulacrumHistoryData>(ordered);
        }

        // An empty table gives a new empty list, not null.
        return new List<SimulacrumHistoryData>();
    }

    /// <summary>
    /// The save runs even when the code is unknown and nothing was changed.
    /// </summary>
    public static void SetName(string code, string name)
    {
        SimulacrumHistoryData md = GetData(code);
        if (md != null) md.name = name;
        SaveGameManager.SaveSimulacrumHistory();
    }

    public static void SetUploaded(string code, bool uploaded)
    {
        SimulacrumHistoryData md = GetData(code);
        if (md != null) md.uploaded = uploaded;
        SaveGameManager.SaveSimulacrumHistory();
    }

    public static SimulacrumHistoryData GetData(string code)
    {
        if (!initialized)
        {
            SaveGameManager.LoadSimulacrumHistory();
            initialized = true;
        }

        if(data == null)
        {
            data = new Dictionary<string, SimulacrumHistoryData>();
        }
        
        if (data.ContainsKey(code))
        {
            return data[code];
        }
        return null;
    }

    /// <summary>
    /// Creates a record for an unseen code, named mapName or "UNSET" when that is null. It stamps
    /// lastPlayed with the current local time in ticks for new and existing records alike, saves,
    /// and returns true only when a record was created.
    /// </summary>
    public static bool SetData(string code, string mapName)
    {
        bool justCreated = false;
        SimulacrumHistoryData md = GetData(code);

        //if doesn't exist
        if(md == null)
        {
            md = new SimulacrumHistoryData(code);
            //use given map name if possible, otherwise mark it unset
            if (mapName == null)
                md.name = "UNSET";
            else
                md.name = mapName;
            justCreated = true;
        }


        md.lastPlayed = System.DateTime.Now.Ticks;

        SetData(md);
        return justCreated;
    }

    private static void SetData(SimulacrumHistoryData md)
    {
        if (data == null)
        {
            data = new Dictionary<string, SimulacrumHistoryData>();
        }

        // Indexer assignment adds or overwrites, so a duplicate code keeps only the latest record.
        data[md.missionCode] = md;

        SaveGameManager.SaveSimulacrumHistory();
    }

    /// <summary>
    /// Entries are merged into the current table rather than replacing it, and a later entry with
    /// the same code wins.
    /// </summary>
    public static void ReadData(NBT.Tags.Tag tag)
    {
        TagList tlist = (TagList)tag["shd"];
        foreach (Tag t in tlist)
        {
            SimulacrumHistoryData md = new SimulacrumHistoryData();
            md.ReadData(t);
            data[md.missionCode] = md;
        }
    }

    public static TagCompound WriteData()
    {
        TagCompound ret = new TagCompound();
        TagList tlist = new TagList(10);
        foreach (KeyValuePair<string, SimulacrumHistoryData> set in data)
        {
            TagCompound t = set.Value.WriteData();
            tlist.Add(t);
        }
        ret.Add("shd", tlist);
        return ret;
    }

    public class SimulacrumHistoryData
    {
        public string missionCode;
        public long lastPlayed;
        public string name;
        public bool uploaded;

        public SimulacrumHistoryData()
        {

        }

        public SimulacrumHistoryData(string code)
        {
            missionCode = code;
            lastPlayed = 0;
            name = string.Empty;
            uploaded = false;
        }

        public void ReadData(Tag tag)
        {
            missionCode = (string)tag["c"];
            lastPlayed = (long)tag["a"];
            name = (string)tag["n"];
            // Any nonzero byte reads as true, while WriteData writes only 0 or 1.
            uploaded = (byte)tag["u"] == 0 ? false : true;
        }

        public TagCompound WriteData()
        {
            return new TagCompound()
            {
                {"c", new TagString(missionCode)},
                {"a", new TagLong(lastPlayed)},
                {"n", new TagString(name)},
                {"u", new TagByte(uploaded ? (byte)1 : (byte)0)},
            };
        }
    }
}
