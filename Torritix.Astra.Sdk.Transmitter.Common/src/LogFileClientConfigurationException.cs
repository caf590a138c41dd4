/*
 * A log-file client exception built from a message only; the inherited status code and status
 * message stay null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class LogFileClientConfigurationException : LogFileClientException
    {
        public LogFileClientConfigurationException(string message) : base(message)
        {

        }
    }
}
