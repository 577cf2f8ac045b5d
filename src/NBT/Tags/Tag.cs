/*
 * Defines the abstract base of every tag, the big-endian stream helpers all tags share, and the
 * implicit conversions that turn a tag back into a plain value. Reading starts at ReadPayload,
 * which maps a type id to a constructor or a static Read method. The compound and list readers
 * call ReadPayload again for their children, so nested data is read recursively. Writing runs the
 * other way: each subclass's writeTag emits only its payload through the Write helpers, and the
 * container writing it puts the TypeId (and name) first. Every read path ends in ReadFully, so a
 * short stream surfaces as NBT_EndOfStreamException.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using NBT.Exceptions;
using UnityEngine;

namespace NBT.Tags
{
    /// <summary>
    /// Base of all tags. Numbers are stored big-endian, as in standard NBT. A tag converts to the
    /// value types the game reads back; numeric kinds convert into one another (a TagByte reads as
    /// an int, a TagFloat as an int by truncation, and so on).
    /// </summary>
    public abstract class Tag
    {
        /// <summary>
        /// Same id as TagType.TAG_COMPOUND, reachable through Tag itself.
        /// </summary>
        public const byte cTagCompound = TagType.TAG_COMPOUND;

        /// <summary>The id written before this tag (see TagType).</summary>
        internal abstract byte TypeId { get; }

        /// <summary>Writes the payload only; the caller writes the type id and name first.</summary>
        public abstract void writeTag(Stream s);

        /// <summary>
        /// Returns the runtime subclass (for example TagInt), exactly what GetType gives.
        /// </summary>
        public Type getType()
        {
            return GetType();
        }

        /// <summary>Only a TagCompound has named children; any other tag throws.</summary>
        public Tag this[string key]
        {
            get
            {
                // TagCompound hides this indexer with its own (declared new). A lookup through a
                // Tag-typed reference therefore lands here and must forward to the compound's
                // indexer, which throws on a missing name.
                TagCompound compound = this as TagCompound;
                if (compound == null)
                    throw new NBT_InvalidTagTypeException(GetType().Name + " has no named children (looked up '" + key + "')");
                return compound[key];
            }
        }

        /// <summary>Only a TagCompound has named children; any other tag throws.</summary>
        public virtual bool Contains(string name)
        {
            // TagCompound overrides this; every other subclass inherits the throw rather than
            // returning false.
            throw new NBT_InvalidTagTypeException(GetType().Name + " has no named children (looked for '" + name + "')");
        }

        #region reading and writing

        /// <summary>Reads the payload of a tag of the given type id.</summary>
        internal static Tag ReadPayload(byte type, Stream s)
        {
            // Each case consumes exactly that type's payload bytes. The type id itself has already
            // been read by the caller: a compound entry or a list header.
            switch (type)
            {
                case TagType.TAG_BYTE: return new TagByte(ReadFully(s, 1)[0]);
                case TagType.TAG_SHORT: return new TagShort(ReadShort(s));
                case TagType.TAG_INT: return new TagInt(ReadInt(s));
                case TagType.TAG_LONG: return new TagLong(BinaryPrimitives.ReadInt64BigEndian(ReadFully(s, 8)));
                case TagType.TAG_FLOAT: return new TagFloat(ReadFloat(s));
                case TagType.TAG_DOUBLE: return new TagDouble(BinaryPrimitives.ReadDoubleBigEndian(ReadFully(s, 8)));
                // The int32 count is read first and sizes the buffer; a negative count fails when
                // the array is allocated.
                case TagType.TAG_BYTE_ARRAY: return new TagByteArray(ReadFully(s, ReadInt(s)));
                case TagType.TAG_STRING: return new TagString(TagString.ReadString(s));
                // The list and compound constructors call back into ReadPayload for their
                // elements, so recursion depth follows the nesting in the data.
                case TagType.TAG_LIST: return new TagList(s);
                case TagType.TAG_COMPOUND: return new TagCompound(s);
                case TagType.TAG_INT_ARRAY: return TagIntArray.Read(s);
                case TagType.TAG_FLOAT_ARRAY: return TagFloatArray.Read(s);
                case TagType.TAG_STRING_ARRAY: return TagStringArray.Read(s);
                case TagType.TAG_VECTOR2: return new TagVector2(ReadVector2(s));
                case TagType.TAG_VECTOR3: return new TagVector3(ReadVector3(s));
                // C# evaluates arguments left to right, so the four floats are taken as x, y, z,
                // w, the order TagQuaternion.writeTag emits.
                case TagType.TAG_QUATERNION: return new TagQuaternion(new Quaternion(ReadFloat(s), ReadFloat(s), ReadFloat(s), ReadFloat(s)));
                case TagType.TAG_VECTOR2_ARRAY: return TagVector2Array.Read(s);
                case TagType.TAG_VECTOR3_ARRAY: return TagVector3Array.Read(s);
                // Any id not listed, TAG_END (0) included, ends here. A compound stops at TAG_END
                // before calling, but a list header with type 0 and a nonzero count lands here.
                default: throw new NBT_InvalidTagTypeException("Unknown tag type id " + type);
            }
        }

        /// <summary>Reads exactly count bytes; a stream that ends first throws.</summary>
        internal static byte[] ReadFully(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            ReadFully(s, buffer);
            return buffer;
        }

        internal static void ReadFully(Stream s, Span<byte> buffer)
        {
            CheckStream(s);
            int done = 0;
            while (done < buffer.Length)
            {
                // Stream.Read may return fewer bytes than asked, so the loop keeps filling the
                // rest of the span; an 8-byte read may arrive as 3 and then 5.
                int n = s.Read(buffer.Slice(done));
                // A return of 0 means the stream has no more data; the message reports how many
                // bytes did arrive.
                if (n <= 0)
                    throw new NBT_EndOfStreamException("Stream ended after " + done + " of " + buffer.Length + " bytes");
                done += n;
            }
        }

        internal static short ReadShort(Stream s)
        {
            // A stack buffer avoids a heap allocation per number; the bytes decode big-endian, so
            // 01 00 reads as 256.
            Span<byte> b = stackalloc byte[2];
            ReadFully(s, b);
            return BinaryPrimitives.ReadInt16BigEndian(b);
        }

        internal static int ReadInt(Stream s)
        {
            Span<byte> b = stackalloc byte[4];
            ReadFully(s, b);
            return BinaryPrimitives.ReadInt32BigEndian(b);
        }

        internal static float ReadFloat(Stream s)
        {
            Span<byte> b = stackalloc byte[4];
            ReadFully(s, b);
            return BinaryPrimitives.ReadSingleBigEndian(b);
        }

        internal static Vector2 ReadVector2(Stream s)
        {
            float x = ReadFloat(s);
            float y = ReadFloat(s);
            return new Vector2(x, y);
        }

        internal static Vector3 ReadVector3(Stream s)
        {
            float x = ReadFloat(s);
            float y = ReadFloat(s);
            float z = ReadFloat(s);
            return new Vector3(x, y, z);
        }

        /// <summary>
        /// The Write helpers do not check s themselves; each shown caller has run CheckStream
        /// first.
        /// </summary>
        internal static void WriteShort(Stream s, short value)
        {
            Span<byte> b = stackalloc byte[2];
            BinaryPrimitives.WriteInt16BigEndian(b, value);
            s.Write(b);
        }

        internal static void WriteInt(Stream s, int value)
        {
            Span<byte> b = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b, value);
            s.Write(b);
        }

        internal static void WriteLong(Stream s, long value)
        {
            Span<byte> b = stackalloc byte[8];
            BinaryPrimitives.WriteInt64BigEndian(b, value);
            s.Write(b);
        }

        internal static void WriteFloat(Stream s, float value)
        {
            Span<byte> b = stackalloc byte[4];
            BinaryPrimitives.WriteSingleBigEndian(b, value);
            s.Write(b);
        }

        internal static void WriteDouble(Stream s, double value)
        {
            Span<byte> b = stackalloc byte[8];
            BinaryPrimitives.WriteDoubleBigEndian(b, value);
            s.Write(b);
        }

        internal static void WriteVector2(Stream s, Vector2 v)
        {
            WriteFloat(s, v.x);
            WriteFloat(s, v.y);
        }

        internal static void WriteVector3(Stream s, Vector3 v)
        {
            WriteFloat(s, v.x);
            WriteFloat(s, v.y);
            WriteFloat(s, v.z);
        }

        internal static void CheckStream(Stream s)
        {
            if (s == null)
                throw new NBT_InvalidArgumentNullException("stream");
        }

        #endregion

        #region conversions

        /// <summary>
        /// Returns the exception for the caller to throw, so each conversion ends in a throw
        /// statement the compiler can see.
        /// </summary>
        static NBT_InvalidTagTypeException WrongType(Tag tag, string target)
        {
            return new NBT_InvalidTagTypeException("Cannot read " + tag.GetType().Name + " as " + target);
        }

        static void CheckNotNull(Tag tag)
        {
            if (tag == null)
                throw new NBT_InvalidArgumentNullException("tag");
        }

        /// <summary>Any numeric tag as a whole number (floats truncate toward zero).</summary>
        static long IntegerValue(Tag tag, string target)
        {
            // A null tag throws before any type test, so a conversion never yields a default value
            // for a missing tag.
            CheckNotNull(tag);
            if (tag is TagByte) return ((TagByte)tag).value;
            if (tag is TagShort) return ((TagShort)tag).value;
            if (tag is TagInt) return ((TagInt)tag).value;
            if (tag is TagLong) return ((TagLong)tag).value;
            // The cast truncates toward zero: a TagFloat of 2.9 gives 2 and one of -2.9 gives -2.
            if (tag is TagFloat) return (long)((TagFloat)tag).value;
            if (tag is TagDouble) return (long)((TagDouble)tag).value;
            throw WrongType(tag, target);
        }

        /// <summary>Any numeric tag as a double.</summary>
        static double RealValue(Tag tag, string target)
        {
            CheckNotNull(tag);
            // Real kinds return directly. Integer kinds fall through to IntegerValue and widen
            // from long, so a TagInt of 7 reads as 7.0.
            if (tag is TagFloat) return ((TagFloat)tag).value;
            if (tag is TagDouble) return ((TagDouble)tag).value;
            return IntegerValue(tag, target);
        }

        public static implicit operator byte(Tag tag)
        {
            // In C#'s default unchecked context the narrowing cast keeps only the low bits, so a
            // TagInt of 300 read as a byte gives 44.
            return (byte)IntegerValue(tag, "byte");
        }

        public static implicit operator short(Tag tag)
        {
            return (short)IntegerValue(tag, "short");
        }

        public static implicit operator int(Tag tag)
        {
            // A TagLong outside the int range is narrowed the same way; a TagDouble of 3.99 gives
            // 3.
            return (int)IntegerValue(tag, "int");
        }

        public static implicit operator long(Tag tag)
        {
            return IntegerValue(tag, "long");
        }

        public static implicit operator float(Tag tag)
        {
            // A TagFloat is returned as is. Other kinds go through double, so a TagDouble is
            // rounded to the nearest float and a TagLong above 2^24 may lose low digits.
            if (tag is TagFloat)
                return ((TagFloat)tag).value;
            return (float)RealValue(tag, "float");
        }

        public static implicit operator double(Tag tag)
        {
            return RealValue(tag, "double");
        }

        public static implicit operator string(Tag tag)
        {
            CheckNotNull(tag);
            // Only the exact tag class matches: numbers are not turned into text, and the numeric
            // operators do not parse a TagString.
            if (tag is TagString) return ((TagString)tag).value;
            throw WrongType(tag, "string");
        }

        public static implicit operator byte[](Tag tag)
        {
            CheckNotNull(tag);
            // The stored array itself is returned, so changes made through the result show up in
            // the tag and in later writes.
            if (tag is TagByteArray) return ((TagByteArray)tag).value;
            throw WrongType(tag, "byte[]");
        }

        public static implicit operator int[](Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagIntArray) return ((TagIntArray)tag).value;
            throw WrongType(tag, "int[]");
        }

        public static implicit operator float[](Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagFloatArray) return ((TagFloatArray)tag).value;
            throw WrongType(tag, "float[]");
        }

        public static implicit operator string[](Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagStringArray) return ((TagStringArray)tag).value;
            throw WrongType(tag, "string[]");
        }

        public static implicit operator Vector2(Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagVector2) return ((TagVector2)tag).value;
            throw WrongType(tag, "Vector2");
        }

        public static implicit operator Vector3(Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagVector3) return ((TagVector3)tag).value;
            throw WrongType(tag, "Vector3");
        }

        public static implicit operator Quaternion(Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagQuaternion) return ((TagQuaternion)tag).value;
            throw WrongType(tag, "Quaternion");
        }

        public static implicit operator Vector2[](Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagVector2Array) return ((TagVector2Array)tag).value;
            throw WrongType(tag, "Vector2[]");
        }

        public static implicit operator Vector3[](Tag tag)
        {
            CheckNotNull(tag);
            if (tag is TagVector3Array) return ((TagVector3Array)tag).value;
            throw WrongType(tag, "Vector3[]");
        }

        #endregion
    }
}
