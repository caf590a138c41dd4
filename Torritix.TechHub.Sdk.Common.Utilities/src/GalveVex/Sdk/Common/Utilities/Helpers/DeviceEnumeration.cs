using System.Runtime.InteropServices;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>SetupAPI device enumeration: the devices of a setup class and their properties.</summary>
public static class DeviceEnumeration
{
    public class DeviceInformation
    {
        public string? Name { get; set; }
        public bool IsPresent { get; set; }
        public string? DeviceId { get; set; }
        public string? Enumerator { get; set; }
        public string? Manufacturer { get; set; }
        public string? PDO { get; set; }
        public string? Service { get; set; }
        public string? PnPClass { get; set; }
        public string? DriverVersion { get; set; }
        public DateTime DriverDate { get; set; }
        public string? DriverProvider { get; set; }
        public string[] HardwareIds { get; set; } = [];
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DevPropKey
    {
        public Guid FmtId;
        public uint Pid;
        public DevPropKey(string fmtId, uint pid) { FmtId = new Guid(fmtId); Pid = pid; }
    }

    /// <summary>SP_DEVINFO_DATA.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SpDevInfoData
    {
        public uint CbSize;
        public Guid ClassGuid;
        public uint DevInst;
        public nint Reserved;
    }

    private const string DeviceFmt = "a45c254e-df1c-4efd-8020-67d146a850e0";
    private const string DriverFmt = "a8b865dd-2e3d-4094-ad97-e593a70c75d6";
    public static readonly DevPropKey DevPropKeyDeviceDeviceDesc = new(DeviceFmt, 2);
    public static readonly DevPropKey DevPropKeyDeviceHardwareIds = new(DeviceFmt, 3);
    public static readonly DevPropKey DevPropKeyDeviceService = new(DeviceFmt, 6);
    public static readonly DevPropKey DevPropKeyDeviceClass = new(DeviceFmt, 9);
    public static readonly DevPropKey DevPropKeyDeviceDriver = new(DeviceFmt, 11);
    public static readonly DevPropKey DevPropKeyDeviceManufacturer = new(DeviceFmt, 13);
    public static readonly DevPropKey DevPropKeyDeviceFriendlyName = new(DeviceFmt, 14);
    public static readonly DevPropKey DevPropKeyDevicePdoName = new(DeviceFmt, 16);
    public static readonly DevPropKey DevPropKeyDeviceEnumeratorName = new(DeviceFmt, 24);
    public static readonly DevPropKey DevPropKeyDeviceInstanceId = new("78c34fc8-104a-4aca-9ea4-524d52996e57", 256);
    public static readonly DevPropKey DevPropKeyDeviceIsPresent = new("540b947e-8b40-45bc-a8a2-6a0b894cbda2", 5);
    public static readonly DevPropKey DevPropKeyDeviceDriverDate = new(DriverFmt, 2);
    public static readonly DevPropKey DevPropKeyDeviceDriverVersion = new(DriverFmt, 3);
    public static readonly DevPropKey DevPropKeyDeviceDriverProvider = new(DriverFmt, 9);
    public static readonly DevPropKey DevPropKeyDeviceInf = new(DriverFmt, 5);

    /// <summary>Adds every device (present or not) of the setup class to <paramref name="devices"/>.</summary>
    public static void GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> devices)
    {
        var guid = new Guid(classGuid);
        var devInfo = SetupDiGetClassDevsW(ref guid, null, 0, 0);
        if (devInfo == -1) return;
        try
        {
            var data = new SpDevInfoData { CbSize = (uint)Marshal.SizeOf<SpDevInfoData>() };
            for (uint i = 0; SetupDiEnumDeviceInfo(devInfo, i, ref data); i++)
            {
                devices.Add(new DeviceInformation
                {
                    Name = Get<string>(devInfo, ref data, DevPropKeyDeviceFriendlyName) ?? Get<string>(devInfo, ref data, DevPropKeyDeviceDeviceDesc),
                    IsPresent = Get<bool>(devInfo, ref data, DevPropKeyDeviceIsPresent),
                    DeviceId = Get<string>(devInfo, ref data, DevPropKeyDeviceInstanceId),
                    Enumerator = Get<string>(devInfo, ref data, DevPropKeyDeviceEnumeratorName),
                    Manufacturer = Get<string>(devInfo, ref data, DevPropKeyDeviceManufacturer),
                    PDO = Get<string>(devInfo, ref data, DevPropKeyDevicePdoName),
                    Service = Get<string>(devInfo, ref data, DevPropKeyDeviceService),
                    PnPClass = Get<string>(devInfo, ref data, DevPropKeyDeviceClass),
                    DriverVersion = Get<string>(devInfo, ref data, DevPropKeyDeviceDriverVersion),
                    DriverDate = Get<DateTime>(devInfo, ref data, DevPropKeyDeviceDriverDate),
                    DriverProvider = Get<string>(devInfo, ref data, DevPropKeyDeviceDriverProvider),
                    HardwareIds = Get<string[]>(devInfo, ref data, DevPropKeyDeviceHardwareIds) ?? []
                });
            }
        }
        finally
        {
            SetupDiDestroyDeviceInfoList(devInfo);
        }
    }

    /// <summary>A property of a device of a set the caller enumerates itself; default when the device has none.</summary>
    public static T? GetDeviceProperty<T>(nint devInfo, SpDevInfoData devInfoData, DevPropKey key) => Get<T>(devInfo, ref devInfoData, key);

    private static T? Get<T>(nint devInfo, ref SpDevInfoData data, DevPropKey key)
    {
        SetupDiGetDevicePropertyW(devInfo, ref data, ref key, out _, null, 0, out var size, 0);
        if (size == 0) return default;
        var buffer = new byte[size];
        if (!SetupDiGetDevicePropertyW(devInfo, ref data, ref key, out var type, buffer, size, out _, 0)) return default;
        object? value = type switch
        {
            0x12 => System.Text.Encoding.Unicode.GetString(buffer).TrimEnd('\0'),                                  // DEVPROP_TYPE_STRING
            0x2012 => System.Text.Encoding.Unicode.GetString(buffer).Split('\0', StringSplitOptions.RemoveEmptyEntries), // DEVPROP_TYPE_STRING_LIST
            0x11 => buffer[0] != 0,                                                                               // DEVPROP_TYPE_BOOLEAN
            0x10 => DateTime.FromFileTimeUtc(BitConverter.ToInt64(buffer)),                                       // DEVPROP_TYPE_FILETIME
            0x07 => BitConverter.ToUInt32(buffer),                                                                // DEVPROP_TYPE_UINT32
            _ => null
        };
        return value is T t ? t : default;
    }

    [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint SetupDiGetClassDevsW(ref Guid classGuid, string? enumerator, nint hwndParent, uint flags);

    [DllImport("setupapi.dll", SetLastError = true)]
    private static extern bool SetupDiEnumDeviceInfo(nint devInfo, uint index, ref SpDevInfoData data);

    [DllImport("setupapi.dll", SetLastError = true)]
    private static extern bool SetupDiDestroyDeviceInfoList(nint devInfo);

    [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetupDiGetDevicePropertyW(nint devInfo, ref SpDevInfoData data, ref DevPropKey key, out uint type,
        byte[]? buffer, uint bufferSize, out uint requiredSize, uint flags);
}
