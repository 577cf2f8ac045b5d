/*
 * Builds one record per Achievement value and one counter per stat name in Init, then calls the
 * save manager's loads. All stat changes pass through SetStat, which unlocks any linked
 * achievement whose target is reached. UnlockAchievement can show the timed popup and asks a
 * SteamStatsAndAchievements object in the scene to sync, unless the unlock came from there.
 * WriteData and ReadData form the saved layout: a compound with an "ach" list of name and flag
 * pairs and a "stat" list of name and value pairs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using NBT.Tags;

/// <summary>
/// The player's local achievements and stats. Lives on the persistent "AchievementCanvas" object,
/// loads ach_stat.dat (and the completion stats and save log) when it wakes, shows a popup on an
/// unlock or progress, and asks the Steam mirror to sync after local changes. Callers save through
/// SaveGameManager.SaveAchievementsAndStats.
/// </summary>
public class Achievements : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and kept across scene loads. Later copies destroy themselves, so
    /// callers reach the achievements only through this field.
    /// </summary>
    public static Achievements instance;

    public enum Achievement
    {
        ACH_0,
        ACH_1,
        ACH_2,
        ACH_3,
        ACH_4,
        ACH_5,
        ACH_6,
        ACH_7,
        ACH_8,
        ACH_9,
        ACH_10,
        ACH_11,
        ACH_12,
        ACH_13,
        ACH_14,
        ACH_15,
        ACH_16,
        ACH_17,
        ACH_18,
        ACH_19
    }

    /// <summary>
    /// One achievement. Only UnlockAchievement and ReadData change achieved after the constructor
    /// sets it false.
    /// </summary>
    public class AchievementRecord
    {
        public Achievement achievementID;
        public string name;
        public string description;
        public bool achieved;
        public string linkedStat;   // null: no progress bar
        public int linkedStatVal;   // the stat value that completes it

        public AchievementRecord(Achievement id, string name, string description, string linkedStat = null, int linkedStatVal = 0)
        {
            this.achievementID = id;
            this.name = name;
            this.description = description;
            this.linkedStat = linkedStat;
            this.linkedStatVal = linkedStatVal;
            this.achieved = false;
        }
    }

    public class Stat
    {
        public string desc;
        public int val;

        public Stat(string desc)
        {
            this.desc = desc;
            this.val = 0;
        }
    }

    // Colour and greyscale icons, indexed by (int)Achievement.
    public Sprite[] achievementSprites;
    /// <summary>
    /// Awake grows both arrays to one slot per Achievement value, so ShowPopup can index them by id
    /// even when the inspector left them short. The added slots hold null.
    /// </summary>
    public Sprite[] achievementBWSprites;

    // The popup shown on an unlock or progress.
    public GameObject popupPanel;
    public Image popupImage;
    public Text popupTitle;
    public Text popupDesc;
    public float popupTime = 4f;

    /// <summary>
    /// Init fills this with one record per Achievement value, keyed by it.
    /// </summary>
    public Dictionary<Achievement, AchievementRecord> achievements = new Dictionary<Achievement, AchievementRecord>();
    /// <summary>
    /// Keyed by the exact STAT_ names from Init. Lookups are case-sensitive, so a caller's name
    /// must match letter for letter.
    /// </summary>
    public Dictionary<string, Stat> stats = new Dictionary<string, Stat>();

    void Awake()
    {
        if (instance != null && instance != this)
        {
            // The first one stays for the whole run.
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        // Example: with 20 Achievement values and an inspector array of 18 sprites, the array is
        // resized to 20 with the last two null. Array.Resize also creates the array when it is
        // null.
        int count = Enum.GetValues(typeof(Achievement)).Length;
        if (achievementSprites == null || achievementSprites.Length < count)
        {
            Array.Resize(ref achievementSprites, count);
        }
        if (achievementBWSprites == null || achievementBWSprites.Length < count)
        {
            Array.Resize(ref achievementBWSprites, count);
        }
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }

        // Init clears both tables, so running it after the loads would wipe whatever they set.
        // ReadData also only updates entries that Init already created.
        Init();
        SaveGameManager.LoadAchievementsAndStats();
        SaveGameManager.LoadMissionSaveLog();
    }

    void Init()
    {
        stats.Clear();
        stats.Add("STAT_REDPARTICLESDESTROYED", new Stat("Red particles destroyed"));
        stats.Add("STAT_REDEMERGENTDESTROYED", new Stat("Red emergents destroyed"));
        stats.Add("STAT_REDSTUNNERSDESTROYED", new Stat("Red stunners destroyed"));
        stats.Add("STAT_REDSTRUCTURESDESTROYED", new Stat("Red structures destroyed"));
        stats.Add("STAT_REDDOPPELSDESTROYED", new Stat("Red doppels destroyed"));
        stats.Add("STAT_REDSHIPSDESTROYED", new Stat("Red ships destroyed"));
        stats.Add("STAT_BLUEPARTICLESDESTROYED", new Stat("Blue particles lost"));
        stats.Add("STAT_BLUEEMERGENTDESTROYED", new Stat("Blue emergents lost"));
        stats.Add("STAT_BLUESTUNNERSDESTROYED", new Stat("Blue stunners lost"));
        stats.Add("STAT_BLUESTRUCTURESDESTROYED", new Stat("Blue structures lost"));
        stats.Add("STAT_BLUEDOPPELSDESTROYED", new Stat("Blue doppels lost"));
        stats.Add("STAT_BLUESHIPSDESTROYED", new Stat("Blue ships lost"));
        stats.Add("STAT_STORYMISSIONSCOMPLETED", new Stat("Story missions completed"));

        achievements.Clear();
        // ACH_1 to ACH_19 are counted into STAT_STORYMISSIONSCOMPLETED, so ACH_0 completes at 19.
        Add(new AchievementRecord(Achievement.ACH_0, "The Whole Story", "Complete the Prelude, every story mission, the Codex and the Epilogue.", "STAT_STORYMISSIONSCOMPLETED", 19));
        Add(new AchievementRecord(Achievement.ACH_1, "Prelude", "Complete the Prelude."));
        // i runs 1 to 15 and maps to ACH_2 to ACH_16: i = 1 gives ACH_2 "Story 1", and i = 15
        // gives ACH_16 "Story 15".
        for (int i = 1; i <= 15; i++)
        {
            Add(new AchievementRecord((Achievement)(i + 1), "Story " + i, "Complete story mission " + i + "."));
        }
        Add(new AchievementRecord(Achievement.ACH_17, "Codex", "Complete the Codex."));
        Add(new AchievementRecord(Achievement.ACH_18, "Story 16", "Complete story mission 16."));
        Add(new AchievementRecord(Achievement.ACH_19, "Epilogue", "Complete the Epilogue."));
    }

    void Add(AchievementRecord r)
    {
        achievements.Add(r.achievementID, r);
    }

    /// <summary>
    /// Known names only; an unknown name is an error in the caller and is logged.
    /// </summary>
    public Stat GetStat(string statName)
    {
        Stat s;
        if (statName != null && stats.TryGetValue(statName, out s))
        {
            return s;
        }
        Debug.LogError("Unknown stat " + statName);
        return null;
    }

    public void AddToStat(string statName, int delta)
    {
        Stat s = GetStat(statName);
        if (s == null)
        {
            return;
        }
        // Goes through SetStat so the target check and sync run. For example, val 18 plus delta 1
        // sets 19, which unlocks ACH_0.
        SetStat(statName, s.val + delta);
    }

    /// <summary>
    /// Sets the value, and unlocks any achievement linked to this stat whose target it reached.
    /// </summary>
    public void SetStat(string statName, int value)
    {
        Stat s = GetStat(statName);
        if (s == null)
        {
            return;
        }
        s.val = value;
        foreach (AchievementRecord r in achievements.Values)
        {
            // linkedStatVal > 0 keeps achievements without a target from unlocking at any value.
            // Because the test is value >= target, a jump past the target still unlocks: setting
            // the story count from 17 to 21 unlocks ACH_0.
            if (r.linkedStat == statName && !r.achieved && r.linkedStatVal > 0 && value >= r.linkedStatVal)
            {
                UnlockAchievement(r.achievementID, false);
            }
        }
        RequestSteamSync();
    }

    public AchievementRecord GetAchievementRecord(Achievement id)
    {
        // The indexer throws KeyNotFoundException for an id not in the table. Init adds every
        // Achievement value, so only a cast from an undefined number fails.
        return achievements[id];
    }

    /// <summary>
    /// noPopup hides the popup; fromSteam marks an unlock that came from the Steam mirror, so it
    /// is not sent back.
    /// </summary>
    public void UnlockAchievement(Achievement id, bool noPopup, bool fromSteam = false)
    {
        AchievementRecord r = GetAchievementRecord(id);
        // An achievement already unlocked gets no popup, log or sync, so repeated calls do
        // nothing.
        if (r.achieved)
        {
            return;
        }
        r.achieved = true;
        Debug.Log("Achievement unlocked: " + id + " " + r.name);
        if (!noPopup)
        {
            ShowPopup(r, "ACHIEVEMENT UNLOCKED: " + r.name, r.description, true);
        }
        if (!fromSteam)
        {
            RequestSteamSync();
        }
    }

    /// <summary>
    /// Shows the popup with the progress of an achievement that has a linked stat.
    /// </summary>
    public void ShowAchievementProgress(Achievement id)
    {
        AchievementRecord r = GetAchievementRecord(id);
        if (r.linkedStat == null)
        {
            return;
        }
        int val = GetStat(r.linkedStat).val;
        // The target falls back to 1 when linkedStatVal is not positive, so the text never shows
        // "/ 0". For ACH_0 with 7 story missions, the title reads "The Whole Story: 7 / 19".
        int target = r.linkedStatVal > 0 ? r.linkedStatVal : 1;
        string progress = r.name + ": " + val + " / " + target;
        Debug.Log("Achievement progress: " + progress);
        // The icon is in colour only once the achievement is achieved, and greyscale while it is
        // in progress.
        ShowPopup(r, progress, r.description, r.achieved);
    }

    void ShowPopup(AchievementRecord r, string title, string desc, bool colour)
    {
        if (popupPanel == null)
        {
            return;
        }
        if (popupTitle != null) popupTitle.text = title;
        if (popupDesc != null) popupDesc.text = desc;
        if (popupImage != null)
        {
            popupImage.sprite = colour ? achievementSprites[(int)r.achievementID] : achievementBWSprites[(int)r.achievementID];
        }
        popupPanel.SetActive(true);
        // Cancelling the pending hide restarts the timer. A second popup shown 3 seconds into a 4
        // second one still stays its full popupTime instead of closing after 1 second.
        CancelInvoke("HidePopup");
        // Invoke finds HidePopup by this string, so renaming that method means changing both
        // strings here.
        Invoke("HidePopup", popupTime);
    }

    void HidePopup()
    {
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }
    }

    void RequestSteamSync()
    {
        // Searches the scene on every call. With no SteamStatsAndAchievements object present, the
        // sync is skipped and only local state changes.
        SteamStatsAndAchievements steam = FindObjectOfType<SteamStatsAndAchievements>();
        if (steam != null)
        {
            steam.Sync();
        }
    }

    public TagCompound WriteData()
    {
        TagCompound ret = new TagCompound();
        TagList alist = new TagList(10);
        foreach (AchievementRecord r in achievements.Values)
        {
            TagCompound t = new TagCompound();
            // Achievements are stored by enum name rather than number. Renaming an Achievement
            // member makes ReadData skip its old entry, while reordering the enum does not.
            t.Add("n", new TagString(r.achievementID.ToString()));
            t.Add("a", new TagByte(r.achieved ? (byte)1 : (byte)0));
            alist.Add(t);
        }
        ret.Add("ach", alist);
        TagList slist = new TagList(10);
        foreach (KeyValuePair<string, Stat> kvp in stats)
        {
            TagCompound t = new TagCompound();
            t.Add("n", new TagString(kvp.Key));
            t.Add("v", new TagInt(kvp.Value.val));
            slist.Add(t);
        }
        ret.Add("stat", slist);
        return ret;
    }

    /// <summary>
    /// Names that this build does not know are skipped.
    /// </summary>
    public void ReadData(TagCompound tag)
    {
        if (tag.Contains("ach"))
        {
            foreach (Tag t in (TagList)tag["ach"])
            {
                string n = t["n"];
                AchievementRecord r;
                // Enum.IsDefined is checked before Enum.Parse, so a name this build lacks is
                // skipped instead of throwing. The name match is case-sensitive.
                if (Enum.IsDefined(typeof(Achievement), n) && achievements.TryGetValue((Achievement)Enum.Parse(typeof(Achievement), n), out r))
                {
                    // Any non-zero byte counts as achieved, and a stored 0 clears an achievement
                    // that was set earlier in the run.
                    r.achieved = (byte)t["a"] != 0;
                }
            }
        }
        if (tag.Contains("stat"))
        {
            foreach (Tag t in (TagList)tag["stat"])
            {
                string n = t["n"];
                Stat s;
                // Stats missing from the data keep the value they had, which is 0 right after
                // Init. Unknown names are dropped.
                if (stats.TryGetValue(n, out s))
                {
                    s.val = t["v"];
                }
            }
        }
    }
}
