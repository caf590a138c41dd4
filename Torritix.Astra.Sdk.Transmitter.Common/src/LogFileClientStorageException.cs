/*
 * A log-file client storage error; the two-string constructor fills the inherited StatusCode and
 * StatusMessage, while the one-string form leaves them null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable()]
    public class LogFileClientStorageException : LogFileClientException
    {
        public LogFileClientStorageException(string message) : base(message)
        {
        }
        public LogFileClientStorageException(string code, string message) : base(code, message)
        {

        }

    }
}
