/*
 * Sealed exception whose three constructors forward straight to Exception; it derives from
 * Exception directly, so catch blocks for ArgumentException will not catch it.
 */
using System;

namespace NBT.Exceptions
{
    public sealed class NBT_InvalidArgumentException : Exception
    {
        public NBT_InvalidArgumentException()
            : base(string.Empty)
        {
        }

        public NBT_InvalidArgumentException(string message)
            : base(message)
        {
        }

        public NBT_InvalidArgumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
