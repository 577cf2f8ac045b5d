/*
 * Holds one Unity Vector3 under the game's id TAG_VECTOR3. It is written as x, y, z big-endian
 * floats and read back by ReadVector3.
 */
using System.IO;
using UnityEngine;

namespace NBT.Tags
{
    public class TagVector3 : Tag
    {
        internal Vector3 value;

        public TagVector3(Vector3 value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_VECTOR3; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteVector3(s, value);
        }
    }
}
