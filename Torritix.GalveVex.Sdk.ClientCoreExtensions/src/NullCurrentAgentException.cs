using System;
using System.Runtime.Serialization;

namespace Torritix.GalveVex.Sdk.ClientCoreExtensions
{
    /// <summary>
    /// Thrown when a <see cref="Torritix.Client.Framework.Interfaces.IAgent"/> instance is expected but not found.
    /// </summary>
    [Serializable]
    public class NullCurrentAgentException : NullReferenceException
    {
        /// <summary>
        /// Default initializer.
        /// </summary>
        public NullCurrentAgentException() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        public NullCurrentAgentException(string message) : base(message) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public NullCurrentAgentException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="inner"></param>
        public NullCurrentAgentException(Exception inner) : base(inner.Message, inner) { }

        /// <summary>
        /// Constructor used during serialization.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [Obsolete("Formatter-based serialization is marked as obsolete in NET8")]
        protected NullCurrentAgentException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
