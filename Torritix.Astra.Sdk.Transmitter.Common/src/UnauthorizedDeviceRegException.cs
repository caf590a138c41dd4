using System;


namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Raised when device registration is not authorized. Unlike most of the other exception types,
    /// it has no Serializable attribute.
    /// </summary>
    public class UnAuthorizedDeviceRegException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnAuthorizedDeviceRegException" /> class.
        /// </summary>
        public UnAuthorizedDeviceRegException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnAuthorizedDeviceRegException" /> class.
        /// </summary>
        /// <param name="message">Error message.</param>
        public UnAuthorizedDeviceRegException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnAuthorizedDeviceRegException" /> class.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="inner">Inner exception reference.</param>
        public UnAuthorizedDeviceRegException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
