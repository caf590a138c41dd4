using System;
using System.Linq;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Expception that can become when pre conditions of caller code has not been fulfilled
    /// </summary>
    [Serializable]
    public class PreconditionException : Exception
    {
        /// <summary>
        /// Creates new instance of Precondition
        /// </summary>
        /// <param name="message">Error messsage</param>
        /// <param name="includePreCondMsg">True to include pre condition message in the message. Else false. Default : True</param>
        public PreconditionException(string message, bool includePreCondMsg = true) : base(includePreCondMsg ? string.Concat("PRECONDITION FAILED- ", message) : message)
        {
        }
    }
}
