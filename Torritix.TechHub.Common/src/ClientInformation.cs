using Torritix.TechHub.Sdk.Common.Identifiers;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Provides client information to identify inputs to telemetry that allow it to be
    /// sent to the appropriate cloud service for processing.
    /// </summary>
    [System.Serializable]
    public class ClientInformation
    {
        /// <summary>
        /// The identifier of the client client application. This allows us to
        /// route data to the correct place.
        /// </summary>
        public ClientAppId ClientAppId { get; }

        /// <summary>
        /// The human readable name of the application. This is sent to the cloud
        /// services to allow for easy identification of the client application
        /// in telemetry and debug logs.
        /// Example: "Torritix Migration Assistant".
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// This is the version number of the client application.
        /// </summary>
        public string ApplicationVersion { get; }

        /// <summary>
        /// Constructor for the class.
        /// The properties are read-only, so a single
        /// constructor sets all of them.
        /// </summary>
        [JsonConstructor]
        public ClientInformation(ClientAppId clientAppId, string applicationName, string applicationVersion)
        {
            // No argument is checked, so null names or versions are stored as given.
            ClientAppId = clientAppId;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }
    }
}
