/*
 * An event argument type that carries one exception, set by the constructor and exposed through a
 * read-only property.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    public class ExceptionReachedEventArgs : EventArgs
    {
        // Constructor.
        public ExceptionReachedEventArgs(Exception exception)
        {
            this.ExceptionDetails = exception;
        }
        public Exception ExceptionDetails { get; }
    }
}
