/*
 * Sealed exception type that only forwards message and inner exception to Exception; the
 * no-argument form sets an empty message.
 */
using System;

namespace NBT.Exceptions
{
    public sealed class NBT_IOException : Exception
    {
        public NBT_IOException()
            : base(string.Empty)
        {
        }

        public NBT_IOException(string message)
            : base(message)
        {
        }

        public NBT_IOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
