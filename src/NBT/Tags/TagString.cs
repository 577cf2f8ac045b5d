/*
 * Holds one string and supplies ReadString and WriteString, the length-prefixed UTF-8 form that
 * compound names and string arrays also use.
 */
using System.IO;
using System.Text;
using NBT.Exceptions;

namespace NBT.Tags
{
    /// <summary>
    /// Payload: a 2-byte big-endian byte count, then the text as UTF-8. A null text is written as
    /// an empty one.
    /// </summary>
    public class TagString : Tag
    {
        internal string value;

        public TagString(string value)
        {
            this.value = value;
        }

        internal override byte TypeId
        {
            get { return TagType.TAG_STRING; }
        }

        public override void writeTag(Stream s)
        {
            // Delegates to WriteString, which also does the null-stream check.
            WriteString(s, value);
        }

        public static string ReadString(Stream s)
        {
            CheckStream(s);
            // The prefix is read as a signed short and reinterpreted as unsigned, so the bytes 80
            // 00 give 32768 rather than -32768.
            int length = (ushort)ReadShort(s);
            return Encoding.UTF8.GetString(ReadFully(s, length));
        }

        public static void WriteString(Stream s, string value)
        {
            CheckStream(s);
            byte[] bytes = Encoding.UTF8.GetBytes(value == null ? string.Empty : value);
            // The limit counts UTF-8 bytes, not characters: 'é' takes 2 bytes.
            if (bytes.Length > ushort.MaxValue)
                throw new NBT_InvalidArgumentException("String of " + bytes.Length + " bytes is longer than " + ushort.MaxValue);
            WriteShort(s, (short)(ushort)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }
    }
}
