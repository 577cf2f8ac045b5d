/*
 * Sealed exception deriving straight from Exception, not ArgumentNullException, so handlers for
 * the framework type miss it; the parameterless constructor gives an empty message.
 */
using System;

namespace NBT.Exceptions
{
    public sealed class NBT_InvalidArgumentNullException : Exception
    {
        public NBT_InvalidArgumentNullException()
            : base(string.Empty)
        {
        }

        public NBT_InvalidArgumentNullException(string message)
            : base(message)
        {
        }

        public NBT_InvalidArgumentNullException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
