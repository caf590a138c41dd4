/*
 * Reads the system power state through the Win32 GetSystemPowerStatus call from the PInvoke
 * library and converts it into simple values. Each method queries afresh. A failed call or any
 * exception becomes -1 or PowerStatus.UnknownErrorOrStatus instead of propagating to the caller.
 */
#pragma warning disable CSI1302

using PInvoke;
using System;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    internal class PowerStatusHelperImplement : IPowerStatusHelper
    {
        public int GetBatteryLifeTimeInSecond()
        {
            try
            {
                Kernel32.SystemPowerStatus power_status = new Kernel32.SystemPowerStatus();
                if (Kernel32.GetSystemPowerStatus(power_status))
                {
                    // The battery life value is returned exactly as the filled structure holds it,
                    // with no further checks.
                    return power_status.BatteryLifeTime;
                }
                else
                {
                    return -1; // UnknownErrorOrACConnected
                }
            }
            catch (Exception)
            {
                return -1; // UnknownErrorOrACConnected
            }
        }

        public Datatypes.PowerStatus GetCurrentPowerStatus()
        {
            try
            {
                Kernel32.SystemPowerStatus power_status = new Kernel32.SystemPowerStatus();
                // An Unknown AC line status is reported the same way as a failed call.
                if ((!Kernel32.GetSystemPowerStatus(power_status)) || (power_status.ACLineStatus == Kernel32.ACLineStatus.Unknown))
                {
                    return Datatypes.PowerStatus.UnknownErrorOrStatus;
                }
                else
                {
                    // Any known line status other than Online, such as Offline, is reported as DC.
                    return (power_status.ACLineStatus == Kernel32.ACLineStatus.Online) ? Datatypes.PowerStatus.AC : Datatypes.PowerStatus.DC;
                }
            }
            catch (Exception)
            {
                return Datatypes.PowerStatus.UnknownErrorOrStatus;
            }
        }
    }
}
