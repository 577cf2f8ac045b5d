/*
 * Holds one float written as 4 big-endian bytes; converting it to an int truncates, so 2.9 reads
 * as 2.
 */
using System.IO;

namespace NBT.Tags
{
    public class TagFloat : Tag
    {
        internal float value;

        public TagFloat(float value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_FLOAT; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteFloat(s, value);
        }
    }
}
