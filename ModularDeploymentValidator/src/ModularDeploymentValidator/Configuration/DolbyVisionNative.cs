using Torritix.Obviria.Logger;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ModularDeploymentValidator.Configuration
{
    [ExcludeFromCodeCoverage]
    public static class DolbyVisionNative
    {
        /// <summary>
        /// Represents Dolby Vision native module responses.
        /// </summary>
        public enum DVStatus : int
        {
            DV_LICENSE_NOT_MATCH = -1,
            DV_LICENSE_NONE = 0,
            DV_LICENSE_VALID = 1,
            DV_LICENSE_VALID_IQ = 2,
        }

        /// <summary>
        /// This method gets called to retrieves a monitor's license information.
        /// </summary>        
        /// <remarks>
        /// This method is not thread safe.
        /// </remarks>
        [DllImport("DoviLicense.dll", EntryPoint = "GetMonitorLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetMonitorLicenseNative(string deviceId);

        /// <summary>
        /// Any status other than "not matched" or "none" counts as licensed. A missing DLL or other
        /// failure is logged and reported as false.
        /// </summary>
        public static bool IsLicenseDevice()
        {
            try
            {
                // Called with an empty device id.
                var status = (DVStatus)GetMonitorLicenseNative(string.Empty);
                return status != DVStatus.DV_LICENSE_NOT_MATCH && status != DVStatus.DV_LICENSE_NONE;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Error in GetMonitorLicense", ex);
                return false;
            }
        }

        /// <summary>
        /// Check whether current platform supports Dolby Vision feature or not
        /// </summary>
        /// <remarks>
        /// This method is not thread safe.
        /// This is the base platform supported capability, and will be ready only when SCREN is disabled.
        /// This capability is decided by Dolby Enabled flag in SMBIOS and will be decided after Dolby solution issued.
        /// 
        /// Return value descriptions:
        /// 
        /// 0: The current platform does not support Dolby Vision.
        /// 1: The current platform supports Dolby Vision.
        /// </remarks>
        [DllImport("DPCC.dll", EntryPoint = "IsPlatformSupported", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern byte IsPlatformSupportedNative();

        /// <summary>
        /// Only a return value of exactly 1 means supported. Load failures yield false.
        /// </summary>
        public static bool IsPlatformSupported()
        {
            try
            {
                return IsPlatformSupportedNative() == 1;
            }
            catch (Exception ex)
            {
                _Logger.Error($"Error in IsPlatformSupported", ex);
                return false;
            }
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DolbyVisionNative));
    }
}
