using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torritix.UUE.VideoPlugin.Core.Models;

namespace Torritix.UUE.VideoPlugin.Core;

/// <summary>
/// Finds the monitor behind a screen (its name and device interface path) and the serial number WMI reports for it.
/// </summary>
public static class ScreenDetection
{
    private const uint EDD_GET_DEVICE_INTERFACE_NAME = 0x00000001;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DISPLAY_DEVICE
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

    public static MonitorDetails GetMonitorInfo(Screen screen)
    {
        var device = new DISPLAY_DEVICE { cb = Marshal.SizeOf<DISPLAY_DEVICE>() };
        if (!EnumDisplayDevices(screen.DeviceName, 0, ref device, EDD_GET_DEVICE_INTERFACE_NAME))
        {
            return new MonitorDetails();
        }

        return new MonitorDetails { FriendlyName = device.DeviceString, InstancePath = device.DeviceID };
    }

    /// <summary>The serial number of the WmiMonitorID instance whose name holds the monitor's instance path.</summary>
    public static string WMIMonitorSerialNumber(string instancePath)
    {
        using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT InstanceName, SerialNumberID FROM WmiMonitorID");
        foreach (ManagementObject monitor in searcher.Get())
        {
            var instanceName = monitor["InstanceName"] as string;
            if (instanceName != null && instancePath.IndexOf(instanceName.Split('_')[0], StringComparison.OrdinalIgnoreCase) >= 0
                && monitor["SerialNumberID"] is ushort[] serial)
            {
                return new string(serial.TakeWhile(c => c != 0).Select(c => (char)c).ToArray());
            }
        }

        return null;
    }
}
