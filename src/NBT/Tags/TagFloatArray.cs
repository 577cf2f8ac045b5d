/*
 * Wraps a non-null float array, written as a count and then the floats. Read reverses this and is
 * what Tag.ReadPayload calls for TAG_FLOAT_ARRAY.
 */
using System.IO;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>Payload: an int32 count, then each float big-endian.</summary>
    public class TagFloatArray : Tag
    {
        internal float[] value;

        public TagFloatArray(float[] value)
        {
            if (value == null)
                throw new NBT_InvalidArgumentNullException("value");
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_FLOAT_ARRAY; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value.Length);
            for (int i = 0; i < value.Length; i++)
                WriteFloat(s, value[i]);
        }

        internal static TagFloatArray Read(Stream s)
        {
            // The count read first sizes the array, so a count of 0 gives an empty array and reads
            // nothing more; a negative count fails at allocation.
            float[] values = new float[ReadInt(s)];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadFloat(s);
            return new TagFloatArray(values);
        }
    }
}
