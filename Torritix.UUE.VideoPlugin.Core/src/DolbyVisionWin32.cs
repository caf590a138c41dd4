namespace Torritix.UUE.VideoPlugin.Core;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

/// <summary>
/// DolbyVisionWin32 is an Externally facing win32 dll.
/// </summary>
[ExcludeFromCodeCoverage]
public static class DolbyVisionWin32
{
    /// <summary>
    /// Values returned as int by GetMonitorLicense; a negative value means a licence exists but
    /// does not match, and 0 means no licence.
    /// </summary>
    public enum DVStatus
    {
        DV_LICENSE_NOT_MATCH = -1,
        DV_LICENSE_NONE = 0,
        DV_LICENSE_VALID = 1,
        DV_LICENSE_VALID_IQ = 2,
    }

    /// <summary>
    /// Gets the Dolby Vision license status of the monitor.
    /// </summary>
    /// <param name="deviceId">DeviceId matching the device display being queried.</param>
    /// <returns>Dolby Vision License Status.</returns>
    [DllImport("DoviLicense.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
    public static extern int GetMonitorLicense(string deviceId);
}
