/*
 * Wraps a non-null string array, written as a count and then each string. Read, used by
 * Tag.ReadPayload, reverses this.
 */
using System.IO;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>Payload: an int32 count, then each string as in TagString (a null element is written as empty).</summary>
    public class TagStringArray : Tag
    {
        internal string[] value;

        public TagStringArray(string[] value)
        {
            if (value == null)
                throw new NBT_InvalidArgumentNullException("value");
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_STRING_ARRAY; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value.Length);
            // Each element goes through TagString.WriteString, so a null element is written with
            // length 0 and reads back as an empty string.
            for (int i = 0; i < value.Length; i++)
                TagString.WriteString(s, value[i]);
        }

        internal static TagStringArray Read(Stream s)
        {
            string[] values = new string[ReadInt(s)];
            // Each element is read with TagString.ReadString after the count, so a count of 0
            // yields an empty array.
            for (int i = 0; i < values.Length; i++)
                values[i] = TagString.ReadString(s);
            return new TagStringArray(values);
        }
    }
}
