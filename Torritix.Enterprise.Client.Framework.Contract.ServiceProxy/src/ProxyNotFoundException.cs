/*
 * Exception that CreateProxy throws when the assembly scan found no proxy class for the requested
 * contract type.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    public class ProxyNotFoundException : Exception
    {
        public ProxyNotFoundException()
        {
        }

        public ProxyNotFoundException(string message) : base(message)
        {
        }

        public ProxyNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
