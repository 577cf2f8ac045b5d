/*
 * Wraps a non-null Vector2 array; each element takes 8 bytes, so 3 vectors give a payload of 4 +
 * 24 = 28 bytes.
 */
using System.IO;
using NBT.Exceptions;
using UnityEngine;

namespace NBT.Tags
{
    /// <summary>Payload: an int32 count, then x, y of each vector as big-endian floats.</summary>
    public class TagVector2Array : Tag
    {
        internal Vector2[] value;

        public TagVector2Array(Vector2[] value)
        {
            if (value == null)
                throw new NBT_InvalidArgumentNullException("value");
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_VECTOR2_ARRAY; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value.Length);
            for (int i = 0; i < value.Length; i++)
                WriteVector2(s, value[i]);
        }

        internal static TagVector2Array Read(Stream s)
        {
            // Takes the count, then calls ReadVector2 once per element, matching WriteVector2's x,
            // y order; Tag.ReadPayload calls this for TAG_VECTOR2_ARRAY.
            Vector2[] values = new Vector2[ReadInt(s)];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadVector2(s);
            return new TagVector2Array(values);
        }
    }
}
