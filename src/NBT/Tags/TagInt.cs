/*
 * Holds one int32 written big-endian, so 1 goes out as 00 00 00 01; every numeric conversion on
 * Tag accepts it.
 */
using System.IO;

namespace NBT.Tags
{
    public class TagInt : Tag
    {
        internal int value;

        public TagInt(int value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_INT; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value);
        }
    }
}
