using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Exception type for HTTP failures. Its name matches System.Net.HttpRetryException, so the
    /// namespace decides which one a catch refers to.
    /// </summary>
    public class HttpRetryException : Exception
    {
        // <summary>
        // Initializes a new instance of the <see cref="HttpRetryException" /> class.
        // </summary>
        public HttpRetryException()
        {
        }

        // <summary>
        // Initializes a new instance of the <see cref="HttpRetryException" /> class.
        // </summary>
        // <param name="message">Error message.</param>
        public HttpRetryException(string message)
            : base(message)
        {
        }

        // <summary>
        // Initializes a new instance of the <see cref="HttpRetryException" /> class.
        // </summary>
        // <param name="message">Error message.</param>
        // <param name="inner">Inner exception reference.</param>
        public HttpRetryException(string message, Exception inner)
            : base(message, inner)
        {
        }

    }
}
