using System;
using System.Runtime.Serialization;

namespace BELVEDOR.ConsolePreferencesHelperPlugin
{
	/// <summary>
	/// Provides exception handling for GetConsolePreferenceHelperException.
	/// </summary>
	[Serializable]
    public class GetConsolePreferenceHelperException : Exception
    {

		/// <summary>
        /// Initializes a new instance of the <see cref="GetConsolePreferenceHelperException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the exception.</param>
        public GetConsolePreferenceHelperException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetConsolePreferenceHelperException"/> class
        /// with a specified error message and a reference to the inner exception that is the cause of this
        /// exception.
        /// </summary>
        /// <param name="message">A message that describes the exception.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// </param>
        public GetConsolePreferenceHelperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializationInfo" /> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="StreamingContext"/> that contains contextual information about the source
        /// or destination.
        /// </param>
        [Obsolete("Formatter-based serialization is marked as obsolete in NET8")]
        protected GetConsolePreferenceHelperException(SerializationInfo info, StreamingContext context)
                    : base(info, context)
        {
        }
    }        
}
