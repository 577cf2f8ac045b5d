/*
 * Holds a Unity Quaternion under the game's own id TAG_QUATERNION; Tag.ReadPayload builds it back
 * from four floats.
 */
using System.IO;
using UnityEngine;

namespace NBT.Tags
{
    /// <summary>Payload: x, y, z, w as big-endian floats.</summary>
    public class TagQuaternion : Tag
    {
        internal Quaternion value;

        public TagQuaternion(Quaternion value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_QUATERNION; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            // The x, y, z, w order here must match the argument order in Tag.ReadPayload.
            WriteFloat(s, value.x);
            WriteFloat(s, value.y);
            WriteFloat(s, value.z);
            WriteFloat(s, value.w);
        }
    }
}
