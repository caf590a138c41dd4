/*
 * Keeps the process-wide network settings: the web proxy that outgoing traffic uses and the
 * traffic rule derived from telemetry consent. The constructor subscribes to consent changes and
 * to an agent event, whose handler acts only on session changes, and InitializeAsync then restores
 * any persisted user-defined proxy, refreshes the proxy and reads consent. RefreshProxy uses the
 * user-defined settings when present and otherwise asks the network helper for the system proxy.
 * Save and reset write or delete the JSON copy in the persistent store before refreshing. Dispose
 * removes both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Newtonsoft.Json;
using BELVEDOR.Manager.Interfaces;

namespace Torritix.TechHub.Transmission
{
    internal class GlobalNetworkSettings : NetworkSettings, IDisposable
    {
        /// <summary>
        /// Persistent store key under which the user-defined proxy settings are kept as JSON.
        /// </summary>
        private const string UserDefinedProxySettingsKey = "UserDefinedProxySettings";

        private readonly INetworkHelper _networkHelper;
        private readonly ITelemetryConsent _telemetryConsent;
        private readonly IDtpLog _logger;
        private readonly IPersistentStore _persistentStore;
        private readonly IAgent _agent;

        private NetworkTrafficRules _allowedNetworkTraffic;
        /// <summary>
        /// Created once by the first refresh; later refreshes swap only its inner proxy, so code
        /// holding WebProxy keeps the same object and sees each change.
        /// </summary>
        private WebProxyProxy _webProxy;
        /// <summary>
        /// Non-null means a user-defined proxy overrides the system proxy in RefreshProxy.
        /// </summary>
        private NetworkProxySettings _userDefinedProxySettings;
        /// <summary>
        /// Set only after InitializeAsync finishes; until then a second InitializeAsync call runs
        /// again and session events are ignored.
        /// </summary>
        private bool _initialized;
        private bool _disposed;

        public GlobalNetworkSettings(INetworkHelper networkHelper, ITelemetryConsent telemetryConsent, IPersistentStore persistentStore, IDtpLog logger, IAgent agent)
        {
            _networkHelper = networkHelper;
            _telemetryConsent = telemetryConsent;
            _logger = logger;
            _persistentStore = persistentStore;
            _agent = agent;

            _telemetryConsent.TelemetryConsentChanged += TelemetryConsentChanged;
            _agent.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChanged);
        }

        /// <summary>
        /// Unset until SetAllowedNetworkTrafficAsync has run, through InitializeAsync or a consent
        /// change.
        /// </summary>
        public override NetworkTrafficRules AllowedNetworkTraffic => _allowedNetworkTraffic;

        public override IWebProxy WebProxy => _webProxy;

        public virtual void RefreshProxy()
        {
            // Note - these methods may throw exceptions, but we do not want to 
            // catch these and surface to the UI or let them stop the program.
            _logger.Info("Refreshing the proxy settings.");
            // A user-defined proxy replaces the helper lookup entirely; any ArgumentException from
            // validating its host and port propagates from here.
            if (_userDefinedProxySettings != null)
            {
                UpdateProxySettings();
                return;
            }

            IWebProxy newProxy;

            try
            {
                newProxy = _networkHelper.GetWebProxy();
            }
            catch (UriFormatException ex)
            {
                _logger.Error(ex, "Unable to parse the proxy address.");
                // An address parse failure falls back to an empty WebProxy rather than keeping the
                // previous proxy; other exception types propagate.
                newProxy = new WebProxy();
            }
            catch (Win32Exception ex)
            {
                _logger.Error(ex, "Unable to retrieve the proxy configuration.");
                newProxy = new WebProxy();
            }

            // Before the first refresh there is no wrapper to update, so one is built around the
            // new proxy.
            if (_webProxy == null)
            {
                _webProxy = new WebProxyProxy(newProxy);
                return;
            }
            
            _webProxy.SetWebProxy(newProxy);
        }

        public virtual async Task InitializeAsync(CancellationToken ct = default)
        {
            if (_initialized)
            {
                return;
            }

            // Restoring first means that if user-defined settings exist, the following refresh
            // takes the user-defined branch.
            RestoreUserDefinedProxySettings();
            RefreshProxy();
            await SetAllowedNetworkTrafficAsync(ct).ConfigureAwait(false);
            _initialized = true;
        }

        private async Task SetAllowedNetworkTrafficAsync(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            bool consent = false;

            try
            {
                consent = await _telemetryConsent.GetTelemetryConsentAsync().ConfigureAwait(false);
            }
            catch (GetTelemetryConsentException ex)
            {
                _logger.Error(ex, "Failed to get telemetry consent.");
            }

            // A failed consent lookup leaves consent false, so failure yields Critical and only
            // confirmed consent yields NonCritical.
            _allowedNetworkTraffic = (consent ? NetworkTrafficRules.NonCritical : NetworkTrafficRules.Critical);
        }

        private void TelemetryConsentChanged(object sender, EventArgs e)
        {
            // Runs on the thread pool without being awaited, so the event raiser is not blocked;
            // it uses no cancellation token.
            _ = Task.Run(async () => await SetAllowedNetworkTrafficAsync().ConfigureAwait(false));
        }

        public void SaveAndUpdateProxySettings(Common.PluginInterfaces.Transmission.NetworkProxySettings proxySettings)
        {
            // Persisting and assigning the settings before RefreshProxy is what makes the refresh
            // take the user-defined branch. The host and port are checked first so invalid
            // settings are never stored.
            if (proxySettings != null)
            {
                // A null argument skips validation, is stored as the JSON text "null" and clears
                // the user-defined settings, so the refresh falls back to the system proxy; on
                // restore that text deserializes to null and is ignored.
                ConstructProxyUri(proxySettings.Host, proxySettings.Port);
            }

            SaveUserDefinedProxyData(proxySettings);
            RefreshProxy();
        }

        private IWebProxy UpdateProxySettings()
        {
            if (_userDefinedProxySettings == null)
            {
                throw new ArgumentNullException(nameof(_userDefinedProxySettings));
            }

            // Built from the saved host and port, so invalid data restored from the store throws
            // here.
            var proxyUri = ConstructProxyUri(_userDefinedProxySettings.Host, _userDefinedProxySettings.Port);

            // Initialize the WebProxy if it's null
            if (_webProxy == null)
            {
                _webProxy = new WebProxyProxy(new WebProxy(proxyUri));
            }
            else
            {
                _webProxy.SetWebProxy(new WebProxy(proxyUri));
            }

            string pwd = null;
            SecureString securePassword = _userDefinedProxySettings.Password;

            // Handle the password - either use SecureString or unsecure string
            if (securePassword != null)
            {
                // Converts the SecureString to a plain string through NetworkCredential.
                pwd = new NetworkCredential(string.Empty, securePassword).Password;
            }
            else
            {
                pwd = _userDefinedProxySettings.Password?.ToString();
            }

            // Set the credentials if the username and password are not empty
            if (!string.IsNullOrWhiteSpace(_userDefinedProxySettings.Username) && !string.IsNullOrWhiteSpace(pwd))
            {
                // Credentials change only when both username and password are non-blank; otherwise
                // the wrapper's Credentials are left as they were.
                _webProxy.Credentials = new NetworkCredential(
                    _userDefinedProxySettings.Username,
                    pwd,
                    _userDefinedProxySettings.Domain);
            }

            _logger.Info($"New Proxy settings updated: {proxyUri}");
            return _webProxy;
        }

        private static Uri ConstructProxyUri(string proxyHost, int? proxyPort)
        {
            if (string.IsNullOrWhiteSpace(proxyHost))
            {
                throw new ArgumentException("ProxyHost is required.", nameof(proxyHost));
            }

            if (Uri.TryCreate(proxyHost, UriKind.Absolute, out var hostUri))
            {
                // If host has no port but a port is provided, add it
                if (hostUri.IsDefaultPort && proxyPort.HasValue)
                {
                    return new Uri($"{hostUri.Scheme}://{hostUri.Host}:{proxyPort.Value}");
                }

                // If both host has a port and proxyPort is provided, ensure consistency (optional extra safety)
                if (!hostUri.IsDefaultPort && proxyPort.HasValue && hostUri.Port != proxyPort.Value)
                {
                    throw new ArgumentException("Conflicting port information provided in proxyHost and proxyPort.");
                }

                return hostUri; // Host already contains valid scheme and port
            }

            // A host that does not parse as an absolute URI is rejected.
            throw new ArgumentException("Invalid host : " + proxyHost);
        }

        // Reset the proxy settings to the default values.
        public void ResetProxySettings()
        {
            // The field is cleared after the store entry so the refresh below falls back to the
            // system proxy.
            DeleteUserDefinedProxyData();
            _userDefinedProxySettings = null;

            RefreshProxy();
            _logger.Info("Proxy settings reset successful");
        }

        private void SaveUserDefinedProxyData(Common.PluginInterfaces.Transmission.NetworkProxySettings proxySettings)
        {
            var serializedProxySettings = JsonConvert.SerializeObject(proxySettings);

            // An existing entry is removed before the new value is set.
            if (_persistentStore.ContainsKey(UserDefinedProxySettingsKey))
            {
                _persistentStore.Remove(UserDefinedProxySettingsKey);
            }

            _persistentStore.SetValue(UserDefinedProxySettingsKey, serializedProxySettings);
            _logger.Info($"Proxy data Saved in the persistent store.");
            // Assigned last, so the field changes only after the store write has succeeded.
            _userDefinedProxySettings = proxySettings;
        }

        private void RestoreUserDefinedProxySettings()
        {
            if (!_persistentStore.ContainsKey(UserDefinedProxySettingsKey))
            {
                _logger.Info($"Proxy data does not exists in the persistent store.");
                return;
            }

            var serialized = _persistentStore.GetValue<string>(UserDefinedProxySettingsKey);

            if (!string.IsNullOrEmpty(serialized))
            {
                _logger.Info("Proxy data exists in the persistent store.");
                _userDefinedProxySettings = JsonConvert.DeserializeObject<NetworkProxySettings>(serialized);
            }

            if (_userDefinedProxySettings != null)
            {
                _logger.Info("Proxy Data retreived from the persistent store");
                // This refresh applies the restored settings at once; InitializeAsync refreshes
                // again right after.
                RefreshProxy();
            }
        }

        private void DeleteUserDefinedProxyData()
        {
            _persistentStore.Remove(UserDefinedProxySettingsKey);
            _logger.Info("Proxy data deleted from the persistent store.");
        }

        private void OnSessionChanged(object sender, EventManagerArgs e)
        {
            // Events arriving before InitializeAsync completes are dropped.
            if (!_initialized) { return; }

            if (!(e is SessionChangeEventArgs args))
            {
                return;
            }

            switch (args.Description.Reason)
            {
                case SessionChangeEventType.ConsoleConnect:
                case SessionChangeEventType.ConsoleDisconnect:
                case SessionChangeEventType.RemoteConnect:
                case SessionChangeEventType.RemoteDisconnect:
                case SessionChangeEventType.SessionLogoff:
                case SessionChangeEventType.SessionLock:
                case SessionChangeEventType.SessionRemoteControl:
                    break;

                // Only logon and unlock refresh the proxy; the other listed reasons, and any
                // reason not listed, do nothing.
                case SessionChangeEventType.SessionLogon:
                case SessionChangeEventType.SessionUnlock:
                    // Update the proxy since network connectivity may have
                    // changed and we should not wait until network activity
                    // occurs to check proxy information.
                    _logger.Info("User session detected, refreshing WebProxy.");
                    RefreshProxy();
                    break;
            }
        }

        public virtual void Dispose()
        {
            // Repeated calls return early so the handlers are unregistered only once.
            if (_disposed)
            {
                return;
            }

            _agent.UnregisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChanged);
            _telemetryConsent.TelemetryConsentChanged -= TelemetryConsentChanged;
            _disposed = true;
        }
    }
}
