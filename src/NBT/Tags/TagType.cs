namespace NBT.Tags
{
    /// <summary>
    /// Type ids written before every tag and list. 0..11 are the standard NBT ids. The game's own
    /// tags (float and string arrays, Unity vectors and quaternions) use ids 100..106.
    /// </summary>
    public static class TagType
    {
        public const byte TAG_END = 0;
        public const byte TAG_BYTE = 1;
        public const byte TAG_SHORT = 2;
        public const byte TAG_INT = 3;
        public const byte TAG_LONG = 4;
        public const byte TAG_FLOAT = 5;
        public const byte TAG_DOUBLE = 6;
        public const byte TAG_BYTE_ARRAY = 7;
        public const byte TAG_STRING = 8;
        public const byte TAG_LIST = 9;
        public const byte TAG_COMPOUND = 10;
        public const byte TAG_INT_ARRAY = 11;

        public const byte TAG_FLOAT_ARRAY = 100;
        public const byte TAG_STRING_ARRAY = 101;
        public const byte TAG_VECTOR2 = 102;
        public const byte TAG_VECTOR3 = 103;
        public const byte TAG_QUATERNION = 104;
        public const byte TAG_VECTOR2_ARRAY = 105;
        public const byte TAG_VECTOR3_ARRAY = 106;

        public const byte COMPOUND = TAG_COMPOUND;
    }
}
