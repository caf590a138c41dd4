/*
 * Serializable exception with empty, message and message-plus-inner constructors, each passing to
 * Exception without adding state.
 */
using System;
using System.Net.Http;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class MessageSchemaException : Exception
    {
        public MessageSchemaException() { }
        public MessageSchemaException(string message) : base(message) { }
        public MessageSchemaException(string message, Exception inner) : base(message, inner) { }
    }

}
