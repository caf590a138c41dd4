/*
 * Writes operating system, BIOS and computer-system details to the log, reading them through WMI
 * wrapper classes. SystemInformation is the entry point and calls the three readers in order: OS,
 * then BIOS, then computer system. Each reader catches and logs its own exceptions, so one failing
 * WMI query does not stop the rest. Error messages are prefixed with the plugin identity taken
 * from the ProximitySensor plugin instance.
 */
using System;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.FrameworkCore.WMI;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Container
{
    internal static class SystemConfiguration
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemConfiguration));

        internal static void SystemInformation()
        {
            // The outer catch only sees exceptions that escape the per-query handlers, such as one
            // thrown while building an error message inside their catch blocks.
            try
            {
                _Logger.Info("Getting the system information.");
                GetWin32OperatingSystemInformation();
                GetWin32BIOSInformation();
                GetWin32ComputerSystemInformation();
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Error occurred while trying to get system configuration information.", e);
            }
        }

        private static void GetWin32BIOSInformation()
        {
            try
            {
                // Single throws when WMI returns zero or several BIOS instances; the catch below
                // then skips only this query.
                using (Win32_BIOS _Win32_BIOS = Win32_BIOS.GetInstances().Cast<Win32_BIOS>().Single())
                {
                    // The serial number is logged at Debug level, while the BIOS version is logged
                    // at Info.
                    _Logger.Debug("ServiceTag: " + _Win32_BIOS.SerialNumber);
                    _Logger.Info("BIOS Version: " + _Win32_BIOS.SMBIOSBIOSVersion);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Error occurred while trying to get Win32 BIOS information.", e);
            }
        }
        private static void GetWin32ComputerSystemInformation()
        {
            try
            {
                // As with BIOS, a count other than one throws and is logged below.
                using (Win32_ComputerSystem _Win32_ComputerSystem = Win32_ComputerSystem.GetInstances().Cast<Win32_ComputerSystem>().Single())
                {
                    _Logger.Info("System Model: " + _Win32_ComputerSystem.Model);
                    _Logger.Info("System SKU: " + _Win32_ComputerSystem.SystemSKUNumber);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Error occurred while trying to get Win32 Computer System information.", e);
            }
        }
        private static void GetWin32OperatingSystemInformation()
        {
            try
            {
                // The OS wrapper is constructed directly instead of enumerated, so no
                // instance-count check happens here.
                using (Win32_OperatingSystem _Win32_OperatingSystem = new Win32_OperatingSystem())
                {
                    _Logger.Info("OS Build Version: " + _Win32_OperatingSystem.Version);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - Error occurred while trying to get Win32 Operating System information.", e);
            }
        }

    }
}
