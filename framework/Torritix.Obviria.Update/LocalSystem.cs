using System;
using System.Linq;
using System.Management;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// What this system says (through WMI) of its firmware password and BitLocker volumes.
    /// </summary>
    public static class LocalSystem
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LocalSystem));

        /// <summary>
        /// Win32_ComputerSystem's password status for <paramref name="passwordType"/> ("Admin" or "PowerOn"): 1 is enabled.
        /// </summary>
        public static BiosPasswordStatus GetBiosPasswordStatusFromWmi(string passwordType)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT {passwordType}PasswordStatus FROM Win32_ComputerSystem"))
                {
                    ManagementBaseObject system = searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault();
                    return Convert.ToInt32(system?[passwordType + "PasswordStatus"]) == 1 ? BiosPasswordStatus.Set : BiosPasswordStatus.NotSet;
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to read the firmware password status", ex);
                return BiosPasswordStatus.NotSet;
            }
        }

        /// <summary>
        /// True when an operating system volume has BitLocker protection on; the status is logged once
        /// (<paramref name="isStatusLogged"/>).
        /// </summary>
        public static bool IsBitLockerEnabledOnAnyOSVolume(ref bool isStatusLogged)
        {
            bool enabled = false;
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2\Security\MicrosoftVolumeEncryption",
                    "SELECT DriveLetter, ProtectionStatus FROM Win32_EncryptableVolume WHERE VolumeType = 0"))
                {
                    enabled = searcher.Get().Cast<ManagementBaseObject>().Any(volume => Convert.ToInt32(volume["ProtectionStatus"]) == 1);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("Unable to read the BitLocker status", ex);
            }
            if (!isStatusLogged)
            {
                _Logger.Info("BitLocker protection on an OS volume: " + enabled);
                isStatusLogged = true;
            }
            return enabled;
        }
    }
}
