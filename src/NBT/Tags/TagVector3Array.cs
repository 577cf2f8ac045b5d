/*
 * Wraps a non-null Vector3 array; each element takes 12 bytes, so 3 vectors give a payload of 4 +
 * 36 = 40 bytes.
 */
using System.IO;
using NBT.Exceptions;
using UnityEngine;

namespace NBT.Tags
{
    /// <summary>Payload: an int32 count, then x, y, z of each vector as big-endian floats.</summary>
    public class TagVector3Array : Tag
    {
        internal Vector3[] value;

        public TagVector3Array(Vector3[] value)
        {
            if (value == null)
                throw new NBT_InvalidArgumentNullException("value");
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_VECTOR3_ARRAY; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteInt(s, value.Length);
            for (int i = 0; i < value.Length; i++)
                WriteVector3(s, value[i]);
        }

        internal static TagVector3Array Read(Stream s)
        {
            // Takes the count, then calls ReadVector3 once per element, matching WriteVector3's x,
            // y, z order; Tag.ReadPayload calls this for TAG_VECTOR3_ARRAY.
            Vector3[] values = new Vector3[ReadInt(s)];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadVector3(s);
            return new TagVector3Array(values);
        }
    }
}
