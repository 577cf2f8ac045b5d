/*
 * Wraps a byte array, rejecting null and keeping the array it is given. Tag.ReadPayload reads it
 * back as an int32 count followed by that many bytes.
 */
using System.IO;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>Payload: an int32 count, then the bytes.</summary>
    public class TagByteArray : Tag
    {
        internal byte[] value;

        public TagByteArray(byte[] value)
        {
            if (value == null)
                throw new NBT_InvalidArgumentNullException("value");
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_BYTE_ARRAY; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value.Length);
            s.Write(value, 0, value.Length);
        }
    }
}
