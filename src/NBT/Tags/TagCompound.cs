using System.Collections;
using System.Collections.Generic;
using System.IO;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>
    /// Named child tags. Enumeration follows insertion order, which for a compound read from a
    /// stream is the order in the file. Payload: each child as its type id, its name (as
    /// TagString.WriteString) and its payload, then a TAG_END byte.
    /// </summary>
    public class TagCompound : Tag, IEnumerable<KeyValuePair<string, Tag>>
    {
        List<string> names = new List<string>();
        Dictionary<string, Tag> tags = new Dictionary<string, Tag>();

        public TagCompound()
        {
        }

        /// <summary>Reads a compound payload: named tags up to and including TAG_END.</summary>
        public TagCompound(Stream s)
        {
            CheckStream(s);
            while (true)
            {
                byte type = ReadFully(s, 1)[0];
                if (type == TagType.TAG_END)
                    break;
                string name = TagString.ReadString(s);
                Add(name, ReadPayload(type, s));
            }
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_COMPOUND; }
        }

        /// <summary>Getting a name that is not here throws; setting adds or replaces.</summary>
        public new Tag this[string name]
        {
            get
            {
                Tag tag;
                if (name == null)
                    throw new NBT_InvalidArgumentNullException("name");
                if (!tags.TryGetValue(name, out tag))
                    throw new NBT_InvalidArgumentException("No tag named '" + name + "'");
                return tag;
            }
            set
            {
                if (name == null)
                    throw new NBT_InvalidArgumentNullException("name");
                if (value == null)
                    throw new NBT_InvalidArgumentNullException("value");
                if (!tags.ContainsKey(name))
                    names.Add(name);
                tags[name] = value;
            }
        }

        /// <summary>Adds a new name; a name already here throws.</summary>
        public void Add(string name, Tag value)
        {
            if (name != null && tags.ContainsKey(name))
                throw new NBT_InvalidArgumentException("A tag named '" + name + "' is already in the compound");
            this[name] = value;
        }

        public override bool Contains(string name)
        {
            return name != null && tags.ContainsKey(name);
        }

        public Tag TryGet(string name, Tag defaultValue)
        {
            Tag tag;
            if (name != null && tags.TryGetValue(name, out tag))
                return tag;
            return defaultValue;
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            foreach (string name in names)
            {
                Tag tag = tags[name];
                s.WriteByte(tag.TypeId);
                TagString.WriteString(s, name);
                tag.writeTag(s);
            }
            s.WriteByte(TagType.TAG_END);
        }

        public IEnumerator<KeyValuePair<string, Tag>> GetEnumerator()
        {
            foreach (string name in names)
                yield return new KeyValuePair<string, Tag>(name, tags[name]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
