/*
 * Stores named conversations and controls which one the ConversationPanel shows. A request made
 * while the panel is busy goes into a FIFO queue. When the panel finishes,
 * ConversationPanelCompletedShow tells GameSpace, clears any pause this manager started, and shows
 * the next queued entry. The names "MISSION_START" and "MISSION_END" are reserved: they are
 * created in the constructor and cannot be removed. The conversations, the queue and two enable
 * flags are saved to and restored from one tag compound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;

public class ConversationsManager
{

    /// <summary>
    /// Names are unique keys, and the panel identifies a conversation by reference, through
    /// GetConversationName.
    /// </summary>
    private Dictionary<string, Conversation> conversations = new Dictionary<string, Conversation>();
    private int currentConversationPage;

    /// <summary>
    /// Holds a deferred show request by name, so the Conversation is looked up again when the
    /// request is dequeued.
    /// </summary>
    private class QueuedConversation
    {
        public string conversation;
        public bool singleMode;
        public float fadeInTime;
        public float fadeOutTime;

        public QueuedConversation()
        {
        }

        public QueuedConversation(string conversation, bool singleMode, float fadeInTime, float fadeOutTime)
        {
            this.conversation = conversation;
            this.singleMode = singleMode;
            this.fadeInTime = fadeInTime;
            this.fadeOutTime = fadeOutTime;            
        }

        public void ReadData(TagCompound tag)
        {
            conversation = (string)tag["c"];
            singleMode = ((byte)tag["s"] != 0);
            fadeInTime = (float)tag["i"];
            fadeOutTime = (float)tag["o"];
        }

        public TagCompound WriteData()
        {
            TagCompound tag = new TagCompound();
            tag["c"] = new TagString(conversation);
            tag["s"] = new TagByte((byte)(singleMode ? 1 : 0));
            tag["i"] = new TagFloat(fadeInTime);
            tag["o"] = new TagFloat(fadeOutTime);
            return tag;
        }
    }
    /// <summary>
    /// Holds at most one entry per name, because ShowConversation will not add a name that is
    /// already queued.
    /// </summary>
    private Queue<QueuedConversation> conversationsToShowQueue = new Queue<QueuedConversation>();
  
    public bool missionStartEnabled;
    public bool missionEndEnabled;

    /// <summary>
    /// True only when this manager paused the game itself, so a pause set elsewhere is never undone
    /// by finishing a conversation.
    /// </summary>
    private bool unpauseConversation;

    public ConversationsManager()
    {

        // Don't allow a normal conversation to have these names. Create them as special cases.
        GetConversation("MISSION_START");
        GetConversation("MISSION_END");

    }

    public Dictionary<string, Conversation> GetConversations()
    {
        return conversations;
    }

    public bool RemoveConversation(string name)
    {
        if (name == "MISSION_START" || name == "MISSION_END") {
            return false;
        }

        if (conversations.ContainsKey(name)) {
            return conversations.Remove(name);
        }

        return false;
    }

    /// <summary>
    /// Only the two reserved names are created on demand. Any other missing name returns null.
    /// </summary>
    public Conversation GetConversation(string name)
    {
        if (conversations.ContainsKey(name)) {
            return conversations[name];
        } else {
            if (name == "MISSION_START" || name == "MISSION_END") {
                return CreateConversation(name);
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// Does a linear search by reference equality. Returns null if the conversation is not stored
    /// under any name.
    /// </summary>
    public string GetConversationName(Conversation conv)
    {
        foreach (KeyValuePair<string, Conversation> entry in conversations) { 
            if (entry.Value == conv) {
                return entry.Key;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the name already exists, without touching the stored conversation. A new
    /// conversation gets one placeholder page for character 1.
    /// </summary>
    public Conversation CreateConversation(string name)
    {
        if (!conversations.ContainsKey(name)) {
            Conversation conversation = new Conversation();
            Conversation.ConversationPage page = new Conversation.ConversationPage();
            page.character = 1;
            page.message = "I am the very model of a modern Major-General, I've information vegetable, animal, and mineral.";
            conversation.AddPage(page);
            conversations[name] = conversation;
            return conversation;
        }

        return null;
    }

    public void ShowConversation(string name, bool singleMode=false, float singleModeFadeInTime=2f, float singleModeFadeOutTime = 8, bool noPause = false)
    {
        // Unknown names are ignored.
        if (conversations.ContainsKey(name)) {
            if (GameSpace.instance.conversationPanel.currentConversation == null) {
                GameSpace.instance.conversationPanel.SetConversation(conversations[name], singleMode, singleModeFadeInTime, singleModeFadeOutTime);
                // The game is paused only for normal-mode shows that did not ask for noPause, and
                // only when it was not already paused.
                if (!GameSpace.instance.paused && !singleMode && !noPause) {
                    unpauseConversation = true;
                    GameSpace.instance.paused = true;
                }
            } else {
                bool showLater = false;
                // A name that is already queued is not queued again, even with different
                // single-mode settings; the first request's settings win.
                foreach (QueuedConversation queuedItem in conversationsToShowQueue) {
                    if (queuedItem.conversation == name) {
                        showLater = true;
                    }
                }
                if (!showLater) {
                    conversationsToShowQueue.Enqueue(new QueuedConversation(name, singleMode, singleModeFadeInTime, singleModeFadeOutTime));
                }
            }
        }
    }

    public void CloseConversation(string name)
    {
        if (conversations.ContainsKey(name)) {
            Conversation conversation = conversations[name];
            // The shown conversation is finished, which also starts the next queued one. Otherwise
            // every queued copy of the name is dropped.
            if (GameSpace.instance.conversationPanel.currentConversation == conversation) {
                GameSpace.instance.conversationPanel.Finish();
            } else {
                RemoveFromQueue(name);
            }
        }
    }

    /// <summary>
    /// Drains the queue into a temporary queue without the matching entries, then refills it, so
    /// the remaining order is kept. Returns whether anything was removed.
    /// </summary>
    private bool RemoveFromQueue(string item)
    {
        bool found = false;
        Queue<QueuedConversation> newQueue = new Queue<QueuedConversation>();
        while (conversationsToShowQueue.Count > 0) {
            QueuedConversation queuedItem = conversationsToShowQueue.Dequeue();
            if (queuedItem.conversation == item) {
                found = true;
            } else {
                newQueue.Enqueue(queuedItem);
            }
        }

        while (newQueue.Count > 0) {
            conversationsToShowQueue.Enqueue(newQueue.Dequeue());
        }

        return found;
    }

    /// <summary>
    /// Called from ConversationPanel.Finish after the panel has cleared its current conversation,
    /// so the ShowConversation below shows immediately. A queued show always passes noPause as
    /// false.
    /// </summary>
    public void ConversationPanelCompletedShow(string conversationName)
    {
        GameSpace.instance.ConversationComplete(conversationName);

        if (unpauseConversation) {
            GameSpace.instance.paused = false;
            unpauseConversation = false;
        }

        if (conversationsToShowQueue.Count > 0) {
            QueuedConversation queuedItem = conversationsToShowQueue.Dequeue();
            ShowConversation(queuedItem.conversation, queuedItem.singleMode, queuedItem.fadeInTime, queuedItem.fadeOutTime, false);
        }
    }

    public bool IsConversationShowing()
    {
        return GameSpace.instance.conversationPanel.gameObject.activeSelf;
    }

    public bool IsSpecificConversationShowing(string convName)
    {
        if (GameSpace.instance.conversationPanel.currentConversation == null) {
            return false;
        }

        return GetConversationName(GameSpace.instance.conversationPanel.currentConversation) == convName;
    }

    /// <summary>
    /// Loaded conversations are merged into the dictionary. A saved name overwrites an existing
    /// one, including the reserved ones created in the constructor. Queued entries are appended.
    /// </summary>
    public void ReadData(Tag tag)
    {
        TagCompound conversationsTag = (TagCompound)tag["c"];
        foreach (KeyValuePair<string, Tag> item in conversationsTag) {
            Conversation conversation = new Conversation();
            conversation.ReadData(item.Value);
            conversations[item.Key] = conversation;
        }

        if (((TagCompound)tag).Contains("qc")) {
            TagCompound queuedConversationsTag = (TagCompound)tag["qc"];
            foreach (KeyValuePair<string, Tag> item in queuedConversationsTag) {
                QueuedConversation queuedConversation = new QueuedConversation();
                queuedConversation.ReadData(item.Value as TagCompound);
                conversationsToShowQueue.Enqueue(queuedConversation);
            }
        }
        
        // When "ms" or "me" is absent, the current flag value is kept.
        if (((TagCompound)tag).Contains("ms")) {
            missionStartEnabled = ((byte)tag["ms"] != 0);
        }

        if (((TagCompound)tag).Contains("me")) {
            missionEndEnabled = ((byte)tag["me"] != 0);
        }
    }

    public TagCompound WriteData()
    {
        TagCompound tag = new TagCompound();

        TagCompound conversationsTag = new TagCompound();
        foreach (KeyValuePair<string, Conversation> item in conversations) {
            conversationsTag[item.Key] = item.Value.WriteData();
        }
        tag["c"] = conversationsTag;

        // "qc" is written only when something is queued. ReadData treats it as optional.
        if (conversationsToShowQueue.Count > 0) {
            TagCompound queuedConversationsTag = new TagCompound();
            int i = 0;
            foreach (QueuedConversation item in conversationsToShowQueue) {
                queuedConversationsTag[(i++).ToString()] = item.WriteData();
            }
            tag["qc"] = queuedConversationsTag;
        }

        tag["ms"] = new TagByte((byte)(missionStartEnabled ? 1 : 0));
        tag["me"] = new TagByte((byte)(missionEndEnabled ? 1 : 0));

        return tag;
    }

}
