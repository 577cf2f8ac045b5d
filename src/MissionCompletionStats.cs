using System;
using System.Collections.Generic;
using NBT.Tags;

/// <summary>
/// Per-mission completion records keyed by mission GUID ("0Prelude", "nStory", a heap or
/// Simulacrum GUID, "Codex", "Epilogue"). Loaded from mcs.dat on first access and saved after
/// every change.
/// </summary>
public static class MissionCompletionStats
{
    public class MissionCompletionData
    {
        public string guid;
        public int playCount;
        public int bestCompletionTime;  // frames at 30 a second
        public int lastCompletionTime;
        public long lastPlayed;         // DateTime ticks
        public float rating = -1f;      // the player's own rating; -1 when not rated
        public bool submittedScore;

        public MissionCompletionData(string guid)
        {
            this.guid = guid;
        }
    }

    static Dictionary<string, MissionCompletionData> data = new Dictionary<string, MissionCompletionData>();
    static bool initialized = false;

    static void EnsureLoaded()
    {
        if (!initialized)
        {
            // Set first: the loader calls ReadData, which must not load again.
            initialized = true;
            SaveGameManager.LoadMissionCompletionStats();
        }
    }

    /// <summary>
    /// Null when the mission was never recorded.
    /// </summary>
    public static MissionCompletionData GetData(string guid)
    {
        EnsureLoaded();
        MissionCompletionData d;
        if (guid != null && data.TryGetValue(guid, out d))
        {
            return d;
        }
        return null;
    }

    static MissionCompletionData GetOrCreate(string guid)
    {
        MissionCompletionData d = GetData(guid);
        if (d == null)
        {
            d = new MissionCompletionData(guid);
            data[guid] = d;
        }
        return d;
    }

    /// <summary>
    /// Records one completion: counts it, keeps the best and the last time, and stamps the date.
    /// </summary>
    public static void SetData(string guid, int completionTimeFrames)
    {
        MissionCompletionData d = GetOrCreate(guid);
        if (d.playCount == 0 || completionTimeFrames < d.bestCompletionTime)
        {
            d.bestCompletionTime = completionTimeFrames;
        }
        d.lastCompletionTime = completionTimeFrames;
        d.playCount++;
        d.lastPlayed = DateTime.Now.Ticks;
        // A new completion has not had its score submitted yet.
        d.submittedScore = false;
        SaveGameManager.SaveMissionCompletionStats();
    }

    public static bool IsMissionComplete(string guid)
    {
        MissionCompletionData d = GetData(guid);
        return d != null && d.playCount > 0;
    }

    public static void SetSubmittedScore(string guid, bool submitted)
    {
        MissionCompletionData d = GetData(guid);
        if (d == null)
        {
            return;
        }
        d.submittedScore = submitted;
        SaveGameManager.SaveMissionCompletionStats();
    }

    public static void ReadData(TagCompound tag)
    {
        if (tag == null || !tag.Contains("mcs"))
        {
            return;
        }
        foreach (Tag t in (TagList)tag["mcs"])
        {
            MissionCompletionData d = new MissionCompletionData(t["g"]);
            d.playCount = t["pc"];
            d.bestCompletionTime = t["bt"];
            d.lastCompletionTime = t["lt"];
            d.lastPlayed = t["lp"];
            d.rating = t["r"];
            d.submittedScore = (byte)t["ss"] != 0;
            data[d.guid] = d;
        }
    }

    public static TagCompound WriteData()
    {
        TagCompound ret = new TagCompound();
        TagList list = new TagList(10);
        foreach (MissionCompletionData d in data.Values)
        {
            list.Add(new TagCompound()
            {
                {"g", new TagString(d.guid)},
                {"pc", new TagInt(d.playCount)},
                {"bt", new TagInt(d.bestCompletionTime)},
                {"lt", new TagInt(d.lastCompletionTime)},
                {"lp", new TagLong(d.lastPlayed)},
                {"r", new TagFloat(d.rating)},
                {"ss", new TagByte(d.submittedScore ? (byte)1 : (byte)0)},
            });
        }
        ret.Add("mcs", list);
        return ret;
    }
}
