/*
 * Sealed exception carrying a message and optional inner exception; the parameterless constructor
 * passes an empty string rather than the default message.
 */
using System;

namespace NBT.Exceptions
{
    public sealed class NBT_EndOfStreamException : Exception
    {
        public NBT_EndOfStreamException()
            : base(string.Empty)
        {
        }

        public NBT_EndOfStreamException(string message)
            : base(message)
        {
        }

        public NBT_EndOfStreamException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
