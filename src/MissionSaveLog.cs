using System.Collections.Generic;
using NBT.Tags;

/// <summary>
/// A persistent log of saved missions: mission GUID to the time (DateTime ticks) it was last
/// saved. Kept in savelog.dat through SaveGameManager.SaveMissionSaveLog / LoadMissionSaveLog;
/// Achievements loads it when the game starts.
/// </summary>
public static class MissionSaveLog
{
    static Dictionary<string, long> log = new Dictionary<string, long>();

    /// <summary>
    /// Merges the stored entries into the log; an entry read later wins.
    /// </summary>
    public static void ReadData(TagCompound tag)
    {
        if (tag == null || !tag.Contains("sl"))
        {
            return;
        }
        foreach (Tag t in (TagList)tag["sl"])
        {
            string guid = t["g"];
            long time = t["t"];
            log[guid] = time;
        }
    }

    public static TagCompound WriteData()
    {
        TagCompound ret = new TagCompound();
        TagList list = new TagList(10);
        foreach (KeyValuePair<string, long> kvp in log)
        {
            list.Add(new TagCompound()
            {
                {"g", new TagString(kvp.Key)},
                {"t", new TagLong(kvp.Value)},
            });
        }
        ret.Add("sl", list);
        return ret;
    }
}
