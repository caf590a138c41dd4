/*
 * A service policy exception created from a message alone, or from a code and message that fill
 * the inherited status properties.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class InvalidResponseException : ServicePolicyException
    {
        public InvalidResponseException(string message) : base(message)
        {
        }

        public InvalidResponseException(string code, string message) : base(code, message)
        {
        }
    }
}
