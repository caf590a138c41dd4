/*
 * Serializable base for log-file client errors. Besides the usual message and inner-exception
 * forms, it carries a status code and status message, which only the two-string constructor sets
 * and which are otherwise null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class LogFileClientException : Exception
    {
        public string StatusCode { get; protected set; }
        public string StatusMessage { get; protected set; }

        public LogFileClientException()
        {

        }

        public LogFileClientException(string message) : base(message)
        {
        }

        /// <summary>
        /// Wraps an exception, reusing its message and keeping it as the inner exception.
        /// </summary>
        public LogFileClientException(Exception exc) : base(exc.Message, exc)
        {

        }

        public LogFileClientException(string statusCode, string statusMessage) : base(statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public LogFileClientException(string message, Exception inner) : base(message, inner)
        {

        }




    }
}
