/*
 * Declares a serializable exception with the usual three constructors, which MagiCOM throws when a
 * server call is attempted without an attached server.
 */
using System;
using System.Runtime.Serialization;

namespace BelviLix.Plugins
{
    [Serializable]
    public class ApplicationException : Exception
    {
        public ApplicationException(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        public ApplicationException(String message)
        : base(message)
        {
        }

        public ApplicationException()
        {
        }
    }
}
