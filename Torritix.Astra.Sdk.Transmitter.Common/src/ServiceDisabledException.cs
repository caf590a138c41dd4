/*
 * A service policy exception; the two-string constructor stores code and message in the inherited
 * status properties, and the one-string form leaves them null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class ServiceDisabledException : ServicePolicyException
    {
        public ServiceDisabledException(string message) : base(message)
        {
        }

        public ServiceDisabledException(string code, string message) : base(code, message)
        {
        }
    }
}
