/*
 * A log-file client exception that takes a message only; the inherited status code and status
 * message stay null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class LogFileUnauthorizedException : LogFileClientException
    {
        public LogFileUnauthorizedException(string message) : base(message)
        {

        }
    }
}
