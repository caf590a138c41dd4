using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Thrown when the telemetry consent cannot be read.
    /// </summary>
    public class GetTelemetryConsentException : Exception
    {
        public GetTelemetryConsentException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
