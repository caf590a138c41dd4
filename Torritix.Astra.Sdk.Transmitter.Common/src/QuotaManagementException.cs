/*
 * A service policy exception built either empty or from a status code and message, which fill the
 * inherited status properties.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class QuotaManagementException : ServicePolicyException
    {
        public QuotaManagementException()
        {

        }

        public QuotaManagementException(string code, string message) : base(code, message)
        {
        }

    }
}
