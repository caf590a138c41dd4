/*
 * Queries WMI for display and driver facts. GetWmiMonitorCount counts Plug and Play entities whose
 * Service is monitor. IsDTTDriverInstalled scans signed-driver records for one PCI device ID whose
 * driver provider name contains Intel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    [ExcludeFromCodeCoverage]
    internal static class PnPEntityExtensions
    {
        #region logger

        /// <summary>
        /// The Logger object
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PnPEntityExtensions));

        #endregion logger

        #region methods

        /// <summary>
        /// method to get the WMI Monitors count
        /// </summary>
        /// <returns>returns the WMI Monitors count</returns>
        public static int GetWmiMonitorCount()
        {
            var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity where service =\"monitor\"");

            // There is no try/catch here, so WMI errors reach the caller. A result of zero means
            // no entity matched.
            return searcher.Get().Count;
        }

        internal static bool IsDTTDriverInstalled()
        {
            try
            {
                var wmiClassSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");
                foreach (ManagementObject managementObject in wmiClassSearcher.Get())
                {
                    // A record with no DeviceID throws here, and the outer catch then ends the
                    // whole scan with false.
                    var deviceID = managementObject["DeviceID"].ToString();
                    string driverProvider;
                    try
                    {
                        driverProvider = managementObject["DriverProviderName"].ToString();
                    }
                    catch (Exception)
                    {
                        // A missing provider name excludes only this record, because the empty
                        // string fails the provider check below.
                        driverProvider = "";
                    }

                    // The device ID test is an ordinal, case-sensitive substring match. The
                    // provider test is case-insensitive, so "Intel Corporation" passes. The first
                    // matching record returns true.
                    if (deviceID.Contains("PCI\\VEN_8086&DEV_9A03") && driverProvider.ToUpperInvariant().Contains("INTEL"))
                    {
                        _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - DeviceID: {managementObject["DeviceID"]} with driver version {managementObject["DriverVersion"]} is found on the device which indicates DTT driver is installed");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - Exception occurred in IsDTTDriverInstalled() method.", ex);
            }
            // Reached both when no record matched and after an exception, so this message is
            // logged in either case.
            _Logger.Info($"{Plugin<ProximitySensor>.Instance.PluginIdentity} - DeviceID: PCI\\VEN_8086&DEV_9A03 is not found on the device which indicates DTT driver is not installed");
            return false;
        }

        #endregion methods
    }
}
