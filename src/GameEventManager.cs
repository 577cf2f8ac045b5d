/*
 * Events sit in a list in the order they were added, and each gets its id from a counter that only
 * goes up. Any change sets a dirty flag. Update counts down every event's frames while the game
 * runs, removes the ones that reach zero, and rebuilds the text only when the flag is set, so an
 * unchanged feed builds no string. WriteData and ReadData store the counter along with the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using NBT.Tags;

/// <summary>
/// The on-screen feed of game events ("ENEMY HQ DESTROYED" and the like), newest first. Each event
/// has an id (so scripts can change it later), a type that picks its colour, an optional map
/// position in pixels, and a fade time in game frames after which it leaves the feed.
/// </summary>
public class GameEventManager : MonoBehaviour
{
    public static GameEventManager instance;

    /// <summary>
    /// The numeric values are what saves store and what SetGameEventType accepts, so reordering
    /// them changes both.
    /// </summary>
    public enum EVENT_TYPE
    {
        GOOD,
        BAD,
        INFO,
        WARNING
    }

    public Text eventText;
    public int defaultFadeTime = 300;   // 10 seconds at 30 frames a second
    /// <summary>
    /// This limits only the text; older events stay in the list and keep counting down.
    /// </summary>
    public int maxShown = 6;

    public class GameEvent
    {
        public int id;
        public EVENT_TYPE type;
        public string message;
        public bool hasLocation;
        public Vector2 pixelPos;
        public int framesLeft;
        public int destroyFlag;
    }

    List<GameEvent> events = new List<GameEvent>();
    /// <summary>
    /// Ids start at 1, and the counter is saved and restored so a loaded game does not hand out an
    /// id that is already in use.
    /// </summary>
    int nextID = 1;
    bool dirty = true;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        // Clears the static only if a newer manager has not already replaced this one.
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        // Events fade in game time, so they wait while the game is paused.
        if (GameSpace.instance != null && !GameSpace.instance.paused)
        {
            // Walks backwards so that RemoveAt does not skip the element after a removed one.
            for (int i = events.Count - 1; i >= 0; i--)
            {
                // An event with the default 300 frames is removed on its 300th unpaused Update,
                // when the count goes from 1 to 0.
                events[i].framesLeft--;
                if (events[i].framesLeft <= 0)
                {
                    events.RemoveAt(i);
                    dirty = true;
                }
            }
        }
        if (dirty)
        {
            Redraw();
        }
    }

    void Redraw()
    {
        // The flag is cleared before the null check, so a missing text field does not cause a
        // retry every frame.
        dirty = false;
        if (eventText == null)
        {
            return;
        }
        StringBuilder sb = new StringBuilder();
        int shown = 0;
        // Starts from the end of the list so the newest event comes first; with 8 events and
        // maxShown 6, indexes 7 down to 2 are shown.
        for (int i = events.Count - 1; i >= 0 && shown < maxShown; i--, shown++)
        {
            if (sb.Length > 0)
            {
                sb.Append("\n");
            }
            sb.Append("<color=").Append(GetColorHex(events[i].type)).Append(">").Append(events[i].message).Append("</color>");
        }
        eventText.text = sb.ToString();
    }

    static string GetColorHex(EVENT_TYPE t)
    {
        switch (t)
        {
            case EVENT_TYPE.GOOD: return "#40FF40";
            case EVENT_TYPE.BAD: return "#FF4040";
            case EVENT_TYPE.WARNING: return "#FFFF40";
            default: return "#FFFFFF";
        }
    }

    GameEvent Find(int id)
    {
        foreach (GameEvent e in events)
        {
            if (e.id == id)
            {
                return e;
            }
        }
        return null;
    }

    int Add(EVENT_TYPE t, string msg, bool hasLocation, Vector2 pixelPos, int destroyFlag)
    {
        GameEvent e = new GameEvent();
        e.id = nextID++;
        e.type = t;
        e.message = msg;
        e.hasLocation = hasLocation;
        e.pixelPos = pixelPos;
        e.framesLeft = defaultFadeTime;
        e.destroyFlag = destroyFlag;
        events.Add(e);
        dirty = true;
        Debug.Log("Game event: " + msg);
        return e.id;
    }

    public int AddEvent(EVENT_TYPE t, string msg)
    {
        return Add(t, msg, false, Vector2.zero, 0);
    }

    public int AddEventAtPixel(EVENT_TYPE t, string msg, Vector2 pixelPos, int destroyFlag = 0)
    {
        return Add(t, msg, true, pixelPos, destroyFlag);
    }

    public int AddEventAtCell(EVENT_TYPE t, string msg, int cellX, int cellY)
    {
        // Places the event at the centre of the cell, half a grid step in from the cell's corner
        // on each axis.
        return Add(t, msg, true, new Vector2(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), 0);
    }

    /// <summary>
    /// Frames from now until the event leaves the feed.
    /// </summary>
    public void SetGameEventFadeTime(int id, int fadeTime)
    {
        GameEvent e = Find(id);
        if (e != null)
        {
            // Replaces the remaining time rather than adding to it; 0 or less removes the event on
            // the next running frame.
            e.framesLeft = fadeTime;
            dirty = true;
        }
    }

    public void SetGameEventMessage(int id, string msg)
    {
        GameEvent e = Find(id);
        if (e != null)
        {
            e.message = msg;
            dirty = true;
        }
    }

    public void SetGameEventType(int id, int type)
    {
        GameEvent e = Find(id);
        if (e != null)
        {
            // Out-of-range values are clamped, so 7 becomes WARNING and -2 becomes GOOD.
            e.type = (EVENT_TYPE)Mathf.Clamp(type, 0, 3);
            dirty = true;
        }
    }

    public TagCompound WriteData()
    {
        TagCompound ret = new TagCompound();
        ret.Add("nid", new TagInt(nextID));
        TagList list = new TagList(10);
        foreach (GameEvent e in events)
        {
            TagCompound t = new TagCompound();
            t.Add("i", new TagInt(e.id));
            t.Add("t", new TagInt((int)e.type));
            // A null message is written as an empty string, so it reads back as "" rather than
            // null.
            t.Add("m", new TagString(e.message ?? string.Empty));
            t.Add("l", new TagByte(e.hasLocation ? (byte)1 : (byte)0));
            t.Add("x", new TagFloat(e.pixelPos.x));
            t.Add("y", new TagFloat(e.pixelPos.y));
            t.Add("f", new TagInt(e.framesLeft));
            t.Add("d", new TagInt(e.destroyFlag));
            list.Add(t);
        }
        ret.Add("e", list);
        return ret;
    }

    public void ReadData(TagCompound tag)
    {
        // Clearing happens before the null check, so a null tag leaves an empty feed and keeps the
        // current nextID.
        events.Clear();
        dirty = true;
        if (tag == null)
        {
            return;
        }
        nextID = tag["nid"];
        foreach (Tag t in (TagList)tag["e"])
        {
            GameEvent e = new GameEvent();
            e.id = t["i"];
            // Unlike SetGameEventType, the stored type is cast without clamping.
            e.type = (EVENT_TYPE)(int)t["t"];
            e.message = t["m"];
            e.hasLocation = (byte)t["l"] != 0;
            e.pixelPos = new Vector2(t["x"], t["y"]);
            e.framesLeft = t["f"];
            e.destroyFlag = t["d"];
            events.Add(e);
        }
    }
}
