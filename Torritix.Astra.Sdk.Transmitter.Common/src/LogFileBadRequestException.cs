/*
 * A log-file client exception built from a message only; its inherited status fields stay null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class LogFileBadRequestException : LogFileClientException
    {
        public LogFileBadRequestException(string message) : base(message)
        {

        }
    }
}
