/*
 * Exception that CreateProxy throws when a matched proxy class lacks the constructor needed to
 * build the proxy.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    public class InvalidProxyException : Exception
    {
        public InvalidProxyException()
        {
        }

        public InvalidProxyException(string message) : base(message)
        {
        }

        public InvalidProxyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
