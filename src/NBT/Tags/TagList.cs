using System.Collections;
using System.Collections.Generic;
using System.IO;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>
    /// Unnamed tags of one type. Payload: the element type id, an int32 count, then each element's
    /// payload. The type id written is that of the elements actually held (the first one's); the
    /// type given to the constructor is written only for an empty list. So a list declared as
    /// TAG_BYTE that holds TagInts is written, and read back, as a list of ints.
    /// </summary>
    public class TagList : Tag, IEnumerable<Tag>
    {
        byte elementType;
        List<Tag> tags = new List<Tag>();

        public TagList(byte elementType)
        {
            this.elementType = elementType;
        }

        /// <summary>Reads a list payload.</summary>
        internal TagList(Stream s)
        {
            elementType = ReadFully(s, 1)[0];
            int count = ReadInt(s);
            for (int i = 0; i < count; i++)
                tags.Add(ReadPayload(elementType, s));
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_LIST; }
        }

        public void Add(Tag tag)
        {
            if (tag == null)
                throw new NBT_InvalidArgumentNullException("tag");
            tags.Add(tag);
        }

        /// <summary>Elements of different types cannot be written: that throws.</summary>
        public override void writeTag(Stream s)
        {
            CheckStream(s);
            byte type = tags.Count > 0 ? tags[0].TypeId : elementType;
            foreach (Tag tag in tags)
            {
                if (tag.TypeId != type)
                    throw new NBT_InvalidTagTypeException("List of type " + type + " holds a tag of type " + tag.TypeId);
            }
            s.WriteByte(type);
            WriteInt(s, tags.Count);
            foreach (Tag tag in tags)
                tag.writeTag(s);
        }

        public IEnumerator<Tag> GetEnumerator()
        {
            return tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
