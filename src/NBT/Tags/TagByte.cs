/*
 * Holds one unsigned byte; its payload is that single byte, read back in Tag.ReadPayload and
 * convertible to any numeric type.
 */
using System.IO;

namespace NBT.Tags
{
    public class TagByte : Tag
    {
        internal byte value;

        public TagByte(byte value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_BYTE; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            s.WriteByte(value);
        }
    }
}
