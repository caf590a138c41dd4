/*
 * Asks the device manager plugin to re-register the device, at most once per 24 hours, as judged
 * by a time the caller supplies and records. It returns true only when the request was made, and
 * turns a missing plugin or any exception into false.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Logging;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Plugin.DeviceManager.Interfaces;
using System;
using System.Threading.Tasks;

namespace Torritix.TechHub.Plugins.Helper
{
    internal static class DeviceReregisterHelper
    {
        private static readonly object _dmLock = new object();
        private static IEnhancedDeviceManagerSimple _instanceEnhancedDeviceManager;

        private static IEnhancedDeviceManagerSimple EnhancedDeviceManager
        {
            get
            {
                // The plugin is looked up once under a lock; a null result is not kept as found,
                // so later calls search again.
                if (_instanceEnhancedDeviceManager != null)
                    return _instanceEnhancedDeviceManager;
                lock (_dmLock)
                {
                    if (_instanceEnhancedDeviceManager != null)
                        return _instanceEnhancedDeviceManager;
                    _instanceEnhancedDeviceManager = AgentInstance.Current.PluginManager.FindPluginByType<IEnhancedDeviceManagerSimple>();
                    return _instanceEnhancedDeviceManager;
                }
            }
        }

        public static async Task<bool> ReregisterAsync(DateTime deviceReregisteredTime, ProxySettings proxy)
        {
            try
            { 
                if (EnhancedDeviceManager is null)
                {
                    SDKLogger.Error($"Failed to register the device: Unable to find Device Manager Plugin", LoggerComponentName.ASTRATRANSMITTER);
                    return false;
                }
                // A time whose time of day is zero, as an unset DateTime has, or one more than 24
                // hours old allows the request. A time stored 25 hours ago passes; one stored 10
                // hours ago returns false.
                if (deviceReregisteredTime.TimeOfDay.Ticks == 0 || DateTime.UtcNow - deviceReregisteredTime > TimeSpan.FromHours(24))
                {
                    SDKLogger.Info("Requested device re-registration", LoggerComponentName.ASTRATRANSMITTER);
                    await EnhancedDeviceManager.Reregister(ServerConfigHelper.GetDMFServerURL(), proxy?.Proxy);
                    return true;
                }
            }
            catch (Exception)
            {
                SDKLogger.Error($"DeviceRegistration error: Exception occurred while re-registration", LoggerComponentName.ASTRATRANSMITTER);
            }
            return false;
        }
    }
}
