using System.Runtime.InteropServices;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;

namespace Torritix.TechHub.PInvoke;

/// <summary>setupapi.dll device information sets.</summary>
public static class Setupapi
{
    [Flags]
    public enum SetupDiGetClassDevsFlags : uint
    {
        Default = 0x01,
        Present = 0x02,
        All = 0x04,
        Profile = 0x08,
        DeviceInterface = 0x10
    }

    /// <summary>SP_DEVINFO_DATA.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SpDevInfoData
    {
        public uint Size;
        public Guid ClassGuid;
        public uint DevInst;
        public nint Reserved;

        /// <summary>The same structure as the SDK's device enumeration reads properties with.</summary>
        public static implicit operator DeviceEnumeration.SpDevInfoData(SpDevInfoData data)
            => new() { CbSize = data.Size, ClassGuid = data.ClassGuid, DevInst = data.DevInst, Reserved = data.Reserved };
    }

    [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetClassDevsW")]
    public static extern nint SetupDiGetClassDevs(ref Guid classGuid, string? enumerator, nint hwndParent, uint flags);

    [DllImport("setupapi.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetupDiEnumDeviceInfo(nint deviceInfoSet, uint memberIndex, ref SpDevInfoData deviceInfoData);

    [DllImport("setupapi.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetupDiDestroyDeviceInfoList(nint deviceInfoSet);
}
