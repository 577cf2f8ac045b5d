/*
 * Holds one double, written as 8 big-endian bytes by WriteDouble and read back in Tag.ReadPayload
 * with ReadDoubleBigEndian.
 */
using System.IO;

namespace NBT.Tags
{
    public class TagDouble : Tag
    {
        internal double value;

        public TagDouble(double value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_DOUBLE; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteDouble(s, value);
        }
    }
}
