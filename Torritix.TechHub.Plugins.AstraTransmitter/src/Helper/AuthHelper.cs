/*
 * Supplies authentication tokens from the device manager plugin, which is found through the
 * agent's plugin manager and cached in a static field. Token requests are serialized by a
 * semaphore. When the server URL differs from the last one recorded in the persistent store, the
 * new URL is saved and the call waits a random 30 to 120 seconds before returning. PersistentStore
 * must be set before the first token request, because the first plugin lookup reads the recorded
 * server from it.
 */
using Torritix.TechHub.Plugins.Helper.Utility;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.DeviceManager.Interfaces;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;

namespace Torritix.TechHub.Plugins.Helper
{
    /// <summary>
    /// A helper class for fetching JWT tokens from Torritix Device Manager Plugin
    /// </summary>
    internal static class AuthHelper
    {
        private static readonly object _dmLock = new object();
        private static readonly SemaphoreSlim _initSync = new SemaphoreSlim(1, 1);
        private static IEnhancedDeviceManagerSimple _instanceEnhancedDeviceManager;

        /// <summary>
        /// Exposes the Device RegistrationServer key and MinDeviceRegDelay MaxDeviceRegdelay
        /// </summary>
        private const string DeviceRegistrationServerKey = "DeviceRegistrationServer";
        private const int MinDeviceRegDelayInMs = 30000; // 30 seconds
        private const int MaxDeviceRegDelayInMs = 120000; // 2 minutes
        private static string _deviceRegistrationServer;
        private static DataPersistentStore _dataPersistentStore;

        /// <summary>
        /// Getter to return EnhancedDeviceManagerSimple instance
        /// </summary>
        private static IEnhancedDeviceManagerSimple EnhancedDeviceManager
        {
            get
            {
                // Double-checked locking: once the plugin is found the unlocked read skips the
                // lock, while a null lookup result leaves the field null so later calls search
                // again.
                if (_instanceEnhancedDeviceManager != null)
                    return _instanceEnhancedDeviceManager;
                lock (_dmLock)
                {
                    if (_instanceEnhancedDeviceManager != null)
                        return _instanceEnhancedDeviceManager;
                    _instanceEnhancedDeviceManager = AgentInstance.Current.PluginManager.FindPluginByType<IEnhancedDeviceManagerSimple>();
                    // The recorded server is loaded together with the plugin, so GetTokenAsync
                    // compares it against the current URL from the first request on.
                    _deviceRegistrationServer = _dataPersistentStore.GetData(DeviceRegistrationServerKey);
                    return _instanceEnhancedDeviceManager;
                }
            }
        }

        /// <summary>
        /// Setter for PersistentStore
        /// </summary>
        internal static DataPersistentStore PersistentStore
        {
            set { _dataPersistentStore = value; }
        }

        /// <summary>
        /// Async method to get JWT Token
        /// </summary>
        public static async Task<string> GetTokenAsync(ProxySettings proxy, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            if (EnhancedDeviceManager is null)
            {
                SDKLogger.Error($"DeviceRegistration error: Unable to find plugin", LoggerComponentName.ASTRATRANSMITTER);
                // An empty token signals failure to the caller instead of an exception.
                return string.Empty;
            }
            var dmfServer = ServerConfigHelper.GetDMFServerURL();
            var token = string.Empty;
            using (await _initSync.DisposableWaitAsync(ct).ConfigureAwait(false))
            {
                token = await EnhancedDeviceManager.GetJwt(dmfServer, proxy?.Proxy).ConfigureAwait(false);
                // Only a non-empty token for a new server updates the record, so after a failed
                // request the server still counts as changed next time.
                if (_deviceRegistrationServer != dmfServer && !string.IsNullOrWhiteSpace(token))
                {
                    _dataPersistentStore.UpdateData(DeviceRegistrationServerKey, dmfServer);
                    _deviceRegistrationServer = dmfServer;
                    // The delay runs while the semaphore is held, so concurrent token requests
                    // wait too; Random.Next excludes its upper bound, giving 30000 to 119999 ms.
                    // Cancelling ends the wait with an exception.
                    await Task.Delay(new Random().Next(MinDeviceRegDelayInMs, MaxDeviceRegDelayInMs), ct);
                }
            }
            return token;
        }
    }
}
