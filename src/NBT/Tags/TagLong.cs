/*
 * Holds one 64-bit value in 8 big-endian bytes; reading it as an int narrows it through
 * IntegerValue's cast.
 */
using System.IO;

namespace NBT.Tags
{
    public class TagLong : Tag
    {
        internal long value;

        public TagLong(long value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_LONG; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteLong(s, value);
        }
    }
}
