using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.Common.DataModel;
using Torritix.Client.Framework.UX.Common.Helpers;
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{
    /// <summary>
    /// Notification protocol plugin exposing interface methods to get protocol URI string.
    /// </summary>
    [Plugin("{8BF24F81-609A-4F77-BB18-7891B997FB0F}", "SytaNix Notification Protocol URI Plugin", PluginOrderGroupType.Normal, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(INotificationProtocolURI))]
    [PublishedUnelevatedInterface(typeof(INotificationProtocolURI))]
    public class NotificationProtocolPlugin : IAgentPlugin, INotificationProtocolURI, IDisposable
    {
        private const string LogId = "NtfPrtPn";
        private const string PluginName = "SytaNix Notification Protocol URI Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{8BF24F81-609A-4F77-BB18-7891B997FB0F}";
        private const string PluginDescription = "Notification Protocol URI";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.example";
        private const string PublisherSupport = "Contact DCF Team.";
        private readonly ILog? _log;
        private readonly IRegistryLocalMachine registryWrapper;
        private bool _disposedValue;

        /// <summary>
        /// Notification protocol URI plugin constructor
        /// </summary>
        /// <param name="agent">Agent instance</param>
        public NotificationProtocolPlugin(IAgent agent)
        {
            _log = ((ILogFactory)agent).CreateLogger(LogId, typeof(NotificationProtocolPlugin));
            registryWrapper = RegistryWrapper.LocalMachine;
        }

        /// <summary>
        /// This method performs the cleanup of allocated resources in this class of the plugin
        /// and supposed to be reused for unmanaged resources, later
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when starting the plugin
        /// </summary>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription,
            };
        }

        /// <summary>
        /// Called when Agent starts
        /// </summary>
        public void OnStartPlugin()
        {
            _log!.Info($"{nameof(NotificationProtocolPlugin)} - {nameof(OnStartPlugin)} started");
        }

        /// <summary>
        /// Called when Agent stops
        /// </summary>
        public void OnStopPlugin()
        {
            _log!.Trace($"{nameof(NotificationProtocolPlugin)} - {nameof(OnStopPlugin)} started");
        }

        /// <summary>
        /// Get installed products in the system which supports notification protocol URI
        /// </summary>
        /// <returns>List of protocol information</returns>
        public Task<List<ProtocolInformation>> GetInstalledProtocolURIs()
        {
            _log?.Info($"{nameof(GetInstalledProtocolURIs)} started");
            List<ProtocolInformation> supportedProducts = new List<ProtocolInformation>();
            // Each installed product has its own subkey under this local machine key; its name is
            // only used for logging.
            string notificationManagerSubKey = Path.Combine("SOFTWARE\\Torritix\\Notification Manager", "ProtocolURIs");
            try
            {
                // Check Protocol URI registry entry
                if (!registryWrapper.SubKeyExists(notificationManagerSubKey))
                {
                    _log?.Info($"{nameof(GetInstalledProtocolURIs)} : Protocol URI registry entry not found");
                    // A missing key is not an error; callers get an empty list.
                    return Task.FromResult(supportedProducts);
                }

                // Checking the presence of product subkey
                string[]? installedProductKeys = registryWrapper.GetSubKeys(notificationManagerSubKey);
                if (installedProductKeys is null)
                {
                    _log?.Info($"{nameof(GetInstalledProtocolURIs)} : No installed product found");
                    return Task.FromResult(supportedProducts);
                }

                foreach (string installedProductKey in installedProductKeys)
                {
                    string productKeyPath = Path.Combine(notificationManagerSubKey, installedProductKey);
                    // Subkeys that vanish between listing and reading are skipped.
                    if (registryWrapper.SubKeyExists(productKeyPath))
                    {
                        // Get the Protocol URI version (default to 0)
                        var protocolInformation = new ProtocolInformation
                        {
                            SupportedProtocolVersion = (ProtocolVersion)registryWrapper.GetRegKeyInt(productKeyPath, "ProtocolVersion", (int)ProtocolVersion.Version0),
                            ProtocolUri = registryWrapper.GetRegKeyString(productKeyPath, "URI", string.Empty),
                        };

                        // Get Product applications Localized Names
                        ReadLocalizedNames(productKeyPath, protocolInformation);

                        _log?.Info($"{nameof(GetInstalledProtocolURIs)} : Found {installedProductKey}");
                        supportedProducts.Add(protocolInformation);
                    }
                }
            }
            catch (SecurityException)
            {
                _log?.Error($"{nameof(GetInstalledProtocolURIs)} failed: No User privilege for reading protocol URI entries for installed products");
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(GetInstalledProtocolURIs)} failed: Error in reading protocol URI entries for installed products");
            }

            return Task.FromResult(supportedProducts);
        }

        /// <summary>
        /// Builds the protocol URI string based on the input protocol param.
        /// </summary>
        /// <param name="protocolParameters">Additional information to trigger specific behavior</param>
        /// <param name="protocolInformation">Protocol information of the product which supports notification protocol URI</param>
        /// <returns>Task of Protocol URI string</returns>
        public Task<string> BuildProtocolURI(ProtocolParameters protocolParameters, ProtocolInformation protocolInformation)
        {
            _log?.Info($"{nameof(BuildProtocolURI)} started");
            string protocolUriParams = string.Empty;
            try
            {
                // Build protocol URI string with protocol parameters
                if (protocolParameters.StartingPlugin != Guid.Empty)
                {
                    // Build Show command with local application GUID and params
                    var ShowPluginCommand = new ShowPluginCommand(protocolParameters.StartingPlugin, protocolParameters.PluginParamter, protocolParameters.PluginPriority);

                    // Disable JSON encoding for escape non ASCII characters to ensure string as it is serialized
                    var jsonSerializerOptions = new JsonSerializerOptions
                    {
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    };
                    // The show command is serialized to JSON inside the params model, which is
                    // then serialized again inside Root, so the payload holds JSON nested as
                    // strings two levels deep before the Base64 step.
                    var astakParams = new ParamModel(CommandType.Internal, (int)InternalCommand.ShowPlugin, JsonSerializer.Serialize(ShowPluginCommand, jsonSerializerOptions));

                    // Base64 encoding of Show command JSON string
                    protocolUriParams = Base64Helper.Base64Encode(JsonSerializer.Serialize(new Root((int)MessageID.Astak, JsonSerializer.Serialize(astakParams, jsonSerializerOptions)), jsonSerializerOptions));
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex, $"{nameof(BuildProtocolURI)} failed: Error in building protocol URI string");
            }

            // On a build failure the parameters stay empty and the URI is still returned with the
            // scheme and colon.
            return Task.FromResult(protocolInformation.ProtocolUri + ":" + protocolUriParams);
        }

        /// <summary>
        /// Fetch localized product name for locale from the given product registry location
        /// </summary>
        /// <param name="productKeyPath">Installed product registry key path</param>
        /// <param name="info">Protocol information to fill localized name fetched</param>
        private void ReadLocalizedNames(string productKeyPath, ProtocolInformation info)
        {
            string productNamesKeyPath = Path.Combine(productKeyPath, "ProductNames");
            if (registryWrapper.SubKeyExists(productNamesKeyPath))
            {
                foreach (KeyValuePair<string, object> nameList in registryWrapper.GetEnumeratedValues(productNamesKeyPath, ExceptionCheckBehavior.ThrowExceptions, _log))
                {
                    // The unnamed default value of the ProductNames key holds the default
                    // application name that SystrayHelper maps to a systray ID.
                    if (string.Equals(nameList.Key, string.Empty))
                    {
                        // Set the Default application name
                        info.DefaultApplicationName = nameList.Value.ToString();
                    }
                    else
                    {
                        // Dictionary Add throws on a duplicate key; this, like any read failure
                        // here, is caught by the caller, which stops listing products.
                        info.LocalizedApplicationNames.Add(nameList.Key, nameList.Value.ToString());
                    }
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }
    }
}
