/*
 * Holds one int16 in 2 big-endian bytes, so -1 is written as FF FF; it converts to any numeric
 * type.
 */
using System.IO;

namespace NBT.Tags
{
    public class TagShort : Tag
    {
        internal short value;

        public TagShort(short value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_SHORT; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteShort(s, value);
        }
    }
}
