/*
 * Sealed exception whose constructors pass message and inner exception to Exception unchanged;
 * built with no arguments, its message is an empty string.
 */
using System;

namespace NBT.Exceptions
{
    public sealed class NBT_InvalidTagTypeException : Exception
    {
        public NBT_InvalidTagTypeException()
			: base(string.Empty)
        {
        }

        public NBT_InvalidTagTypeException(string message)
            : base(message)
        {
        }

        public NBT_InvalidTagTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
