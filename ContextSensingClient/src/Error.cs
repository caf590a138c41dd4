/*
 * Error pairs an ErrorType with descriptive text; ErrorException wraps one so it can be thrown,
 * using Description as the message.
 */
using System;

namespace ContextSensingClient
{
    public class Error
    {
        public ErrorType ErrorType { get; set; }

        public string Description { get; set; }
    }

    public class ErrorException : Exception
    {
        public ErrorException(Error error) : base(error.Description)
        {
            errorObject = error;
        }

        /// <summary>
        /// Reads and writes through to the wrapped Error, so changes also show in errorObject.
        /// </summary>
        public ErrorType errorType
        {
            get { return errorObject.ErrorType; }
            set { errorObject.ErrorType = value; }
        }

        public Error errorObject { get; }
    }
}
