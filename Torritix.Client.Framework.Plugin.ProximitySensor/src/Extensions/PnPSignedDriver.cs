/*
 * Copies every Win32_PnPSignedDriver record from WMI into PnPSignedDriver objects, keeping six
 * descriptive string properties of each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Extensions
{
    /// <summary>
    /// Plain holder filled by GetAllDriversfromPnpSignedDevices. Each property holds the text of
    /// the WMI property with the same name, or null when WMI reports no value.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PnPSignedDriver
    {
        public string Description { get; set; }

        public string DeviceClass { get; set; }

        public string DeviceID { get; set; }

        public string DeviceName { get; set; }

        public string FriendlyName { get; set; }

        public string HardWareID { get; set; }
    }

    [ExcludeFromCodeCoverage]
    internal static class PnPSingedExtensions
    {
        #region methods

        /// <summary>
        /// method to get the present driver info from the device using wmi method
        /// </summary>
        /// <returns>returns list of driver info present on the device</returns>
        internal static List<PnPSignedDriver> GetAllDriversfromPnpSignedDevices()
        {
            List<PnPSignedDriver> driversList = new List<PnPSignedDriver>();

            try
            {
                var wmiClassSearcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");
                foreach (ManagementObject managementObject in wmiClassSearcher.Get())
                {
                    PnPSignedDriver pnPSignedDriverObject = new PnPSignedDriver();
                    // The null-conditional call turns a missing WMI value into null instead of
                    // throwing, so one incomplete record does not stop the scan.
                    pnPSignedDriverObject.Description = managementObject["Description"]?.ToString();
                    pnPSignedDriverObject.DeviceClass = managementObject["DeviceClass"]?.ToString();
                    pnPSignedDriverObject.DeviceID = managementObject["DeviceID"]?.ToString();
                    pnPSignedDriverObject.DeviceName = managementObject["DeviceName"]?.ToString();
                    pnPSignedDriverObject.FriendlyName = managementObject["FriendlyName"]?.ToString();
                    pnPSignedDriverObject.HardWareID = managementObject["HardWareID"]?.ToString();
                    driversList.Add(pnPSignedDriverObject);
                }
            }
            catch (Exception ex)
            {
                // Any failure reaches the caller, so a partly filled list is never returned.
                throw ex;
            }

            // Empty, not null, when WMI returns no records.
            return driversList;
        }

        #endregion methods
    }
}
