/*
 * Sealed Exception subclass with the usual three constructors; when built without arguments its
 * message is an empty string, not the runtime default.
 */
using System;

namespace NBT.Exceptions
{
    public sealed class NBT_Exception : Exception
    {
        public NBT_Exception()
            : base(string.Empty)
        {
        }

        public NBT_Exception(string message)
            : base(message)
        {
        }

        public NBT_Exception(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
