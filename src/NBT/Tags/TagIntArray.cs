/*
 * Wraps a non-null int array, written as a count and then each element. Read reverses this and is
 * called by Tag.ReadPayload for TAG_INT_ARRAY.
 */
using System.IO;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>Payload: an int32 count, then each int big-endian.</summary>
    public class TagIntArray : Tag
    {
        internal int[] value;

        public TagIntArray(int[] value)
        {
            if (value == null)
                throw new NBT_InvalidArgumentNullException("value");
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_INT_ARRAY; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value.Length);
            for (int i = 0; i < value.Length; i++)
                WriteInt(s, value[i]);
        }

        internal static TagIntArray Read(Stream s)
        {
            // Elements are read one ReadInt at a time after the count; a stream that ends early
            // throws NBT_EndOfStreamException from ReadFully.
            int[] values = new int[ReadInt(s)];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadInt(s);
            return new TagIntArray(values);
        }
    }
}
