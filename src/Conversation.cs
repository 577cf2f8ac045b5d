/*
 * Holds one conversation as an ordered list of pages, each pairing a character index with a
 * message string, and lets callers add, insert, remove and reorder pages by index. The nested page
 * type saves itself under the short keys "c" and "m". The conversation saves its pages under "p"
 * in a compound keyed by their position, and reads them back by appending to whatever pages it
 * already holds.
 */
using System;
using System.Collections.Generic;
using NBT.Tags;

public class Conversation
{
    /// <summary>
    /// The list order is the order pages are shown in; every index parameter below is a position in
    /// this list.
    /// </summary>
    private List<ConversationPage> pages = new List<ConversationPage>();

    public Conversation() {
    }

    /// <summary>
    /// The index may equal the page count, which appends. Any larger or negative index makes
    /// List.Insert throw.
    /// </summary>
    public void AddPageAt(int character, string message, int i)
    {
        pages.Insert(i, new ConversationPage(character, message));
    }

    public void AddPage(int character, string message)
    {
        pages.Add(new ConversationPage(character, message));
    }

    public void AddPageAt(ConversationPage page, int i)
    {
        pages.Insert(i, page);
    }

    public void AddPage(ConversationPage page)
    {
        pages.Add(page);
    }

    public void RemovePage(int i)
    {
        pages.RemoveAt(i);
    }

    public void ClearPages()
    {
        pages.Clear();
    }

    /// <summary>
    /// Swaps page i with the one before it, so i = 2 ends up at 1. Index 0 or an index out of range
    /// is silently ignored.
    /// </summary>
    public void MovePageUp(int i)
    {
        if (i > 0 && i < pages.Count) {
            ConversationPage page = pages[i];
            pages.RemoveAt(i);
            pages.Insert(i - 1, page);
        }
    }

    /// <summary>
    /// The last page and out-of-range indices are ignored, so a page never moves past the end.
    /// </summary>
    public void MovePageDown(int i)
    {
        if (i >= 0 && i < pages.Count - 1) {
            ConversationPage page = pages[i];
            pages.RemoveAt(i);
            pages.Insert(i + 1, page);
        }
    }

    public ConversationPage GetPageAt(int i)
    {
        return pages[i];
    }

    public int GetPageCount()
    {
        return pages.Count;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so changes made by the caller change this
    /// conversation.
    /// </summary>
    public List<ConversationPage> GetPages()
    {
        return pages;
    }

    /// <summary>
    /// Pages are appended, not replaced, so call this on an empty conversation. Order follows the
    /// compound's enumeration order; the numeric keys are not parsed.
    /// </summary>
    public void ReadData(Tag tag)
    {
        TagCompound conversationTag = (TagCompound)tag["p"];
        foreach (KeyValuePair<string, Tag> item in conversationTag) {
            ConversationPage page = new ConversationPage();
            page.ReadData(item.Value);
            pages.Add(page);
        }
    }

    public TagCompound WriteData()
    {
        TagCompound tag = new TagCompound();

        TagCompound conversationTag = new TagCompound();
        int pnum = 0;
        foreach (ConversationPage page in pages) {
            // Keys are "0", "1", "2"… in list order.
            conversationTag.Add((pnum++).ToString(), page.WriteData());
        }

        tag["p"] = conversationTag;
        return tag;
    }

    public class ConversationPage
    {

        public int character;
        public string message;

        public ConversationPage() {
        }

        public ConversationPage(int character, string message)
        {
            this.character = character;
            this.message = message;
        }

        public void ReadData(Tag tag)
        {
            // Both keys must be present; the casts read them without checking.
            character = (int)tag["c"];
            message = (string)tag["m"];
        }

        public TagCompound WriteData()
        {
            TagCompound tag = new TagCompound();
            tag["c"] = new TagInt(character);
            tag["m"] = new TagString(message);
            return tag;
        }

    }
}
