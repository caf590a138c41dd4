/*
 * Serializable base for service policy errors. It adds a returned status code and status message,
 * which only the two-string constructor sets and which subclasses may change through the protected
 * setters.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class ServicePolicyException : Exception
    {
        public string ServicePolicyReturnStatusCode { get; protected set; }
        public string ServicePolicyReturnStatusMessage { get; protected set; }

        public ServicePolicyException()
        {

        }

        public ServicePolicyException(string message) : base(message)
        {
        }

        /// <summary>
        /// The status message also becomes the exception's Message.
        /// </summary>
        public ServicePolicyException(string statusCode, string statusMessage) : base(statusMessage)
        {
            ServicePolicyReturnStatusCode = statusCode;
            ServicePolicyReturnStatusMessage = statusMessage;
        }

        public ServicePolicyException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
