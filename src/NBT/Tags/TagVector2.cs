/*
 * Holds one Unity Vector2 under the game's id TAG_VECTOR2. It is written as x then y big-endian
 * floats and read back by ReadVector2.
 */
using System.IO;
using UnityEngine;

namespace NBT.Tags
{
    public class TagVector2 : Tag
    {
        internal Vector2 value;

        public TagVector2(Vector2 value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_VECTOR2; }
        }

        public override void writeTag(Stream s)
        {
            CheckStream(s);
            WriteVector2(s, value);
        }
    }
}
