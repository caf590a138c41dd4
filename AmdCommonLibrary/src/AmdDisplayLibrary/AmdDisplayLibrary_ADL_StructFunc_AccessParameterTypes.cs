using System.Runtime.InteropServices;
using static AMDDisplayLibrary.ADLDefines;

namespace AmdDisplayLibrary;
/// <summary>
/// Contain adapter information.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLAdapterInfo
{
    /// <summary>
    /// Size of the structure.
    /// </summary> 
    public int Size;

    /// <summary>
    /// The ADL index handle. One GPU may be associated with one or two index handles
    /// </summary>
    public int AdapterIndex;

    /// <summary>
    /// Unique ID associated with a specific adapter.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string Udid;

    /// <summary>
    /// The BUS number associated with this adapter. 
    /// </summary>
    public int BusNumber;

    /// <summary>
    /// The driver number associated with this adapter.
    /// </summary>
    public int DriverNumber;

    /// <summary>
    /// The function number.
    /// </summary>
    public int FunctionNumber;

    /// <summary>
    /// The vendor ID associated with this adapter.
    /// </summary>
    public int VendorID;

    /// <summary>
    /// Adapter name.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string AdapterName;

    /// <summary>
    /// Name which is shown in the display properties
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DisplayName;

    /// <summary>
    /// Present or not; 1 if this adapter is physically present.
    /// </summary>
    public int Present;

    /// <summary>
    /// Indicates if the adapater is connected to display output. If there is noboot display it will be set to 0.
    /// </summary>
    public int Exist;

    /// <summary>
    /// Driver registry path to this adapter.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DriverPath;

    /// <summary>
    /// Driver registry path to this adapter.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DriverPathExt;

    /// <summary>
    /// The PNP string from Windows. 
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string PnpString;

    /// <summary>
    /// OS Display Index. For Vista, this index is the same as in Catalyst Control Center. For XP, it is always the case that OS Display Index = ADL index + 1.
    /// </summary>
    public int SystemDisplayIndex;
}

/// <summary>
/// A batch of ADLAdapterInfo
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLAdapterInfoArray
{
    /// <summary>
    /// The structure contain adapter array.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADL_MAX_ADAPTERS)]
    public ADLAdapterInfo[] ADLAdapterInfo;
}

/// <summary>
/// Contain extended adapter information.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLAdapterInfoX2
{
    /// <summary>
    /// Size of the structure.
    /// </summary>
    public int Size;

    /// <summary>
    /// The ADL index handle. One GPU may be associated with one or two index handles
    /// </summary>
    public int AdapterIndex;

    /// <summary>
    /// Unique ID associated with a specific adapter.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string Udid;

    /// <summary>
    /// The BUS number associated with this adapter.
    /// </summary>
    public int BusNumber;

    /// <summary>
    /// The driver number associated with this adapter.
    /// </summary>
    public int DriverNumber;

    /// <summary>
    /// The function number.
    /// </summary>
    public int FunctionNumber;

    /// <summary>
    /// The vendor ID associated with this adapter.
    /// </summary>
    public int VendorID;

    /// <summary>
    /// Adapter name.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string AdapterName;

    /// <summary>
    /// Name which is shown in the display properties
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DisplayName;

    /// <summary>
    /// Present or not; 1 if this adapter is physically present.
    /// </summary>
    public int Present;

    /// <summary>
    /// Indicates if the adapater is connected to display output.
    /// </summary>
    public int Exist;

    /// <summary>
    /// Driver registry path to this adapter.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DriverPath;

    /// <summary>
    /// Extended driver registry path to this adapter.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DriverPathExt;

    /// <summary>
    /// The PNP string from Windows.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string PnpString;

    /// <summary>
    /// OS Display Index.
    /// </summary>
    public int OSDisplayIndex;

    /// <summary>
    /// Bit mask of the supported adapter information.
    /// </summary>
    public int InfoMask;

    /// <summary>
    /// Bit values of the adapter information.
    /// </summary>
    public int InfoValue;
}

/// <summary>
/// Contain information about the video BIOS.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLBiosInfo
{
    /// <summary>
    /// BIOS part number.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string PartNumber;

    /// <summary>
    /// Version string.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string Version;

    /// <summary>
    /// BIOS date in yyyy/mm/dd hh:mm format.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string Date;
}


/// <summary>
/// Display ID
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLDisplayID
{
    /// <summary>
    /// Display Logical index.
    /// </summary>
    internal int DisplayLogicalIndex;

    /// <summary>
    /// Display Physical index.
    /// </summary>
    internal int DisplayPhysicalIndex;

    /// <summary>
    /// Display Logical Adapter index
    /// </summary>
    internal int DisplayLogicalAdapterIndex;

    /// <summary>
    /// Display Physical Adapter index
    /// </summary>
    internal int DisplayPhysicalAdapterIndex;
}

/// <summary>
/// ADLDisplayInfo Masks
/// </summary>
public enum ADLDisplayInfoMasks
{

    /// Bit defines whether the display is connected
    DisplayConnected = 0x00000001 // 1

    /// Bit defines whether the display is mapped (is a combination of grouped displays
    , DisplayMapped = 0x00000002 // 2

    /// Bit defines a display is non local (digitally remoted)
    , NonLocal = 0x00000004 // 4

    /// Bit defines whether the display is forcible attached
    , ForcibleSupported = 0x00000008 // 8

    /// Bit defines whether Generic Lock is supported
    , GenLockSupported = 0x00000010 // 16

    /// Bit defines whether MVPU is supported on the display
    , MultiVpuSupported = 0x00000020 // 32

    /// Represents the value for the all devices that are being enumerated and not
    /// attached to the desktop.
    , LdaDisplay = 0x00000040 //64

    /// Bit defines whether the source of the addressable mode timing override (CUSTOM_MODE) functionality (requires ASIC-specific support)
    , ModeTimingOverRidesSupported = 0x00000080 //128

    /// Bit defines whether single manner is supported
    , MannerSupportedSingle = 0x00000100 //256

    /// Bit defines whether clone manner is supported
    , MannerSupportedClone = 0x00000200 //512

    /// Bit defines whether 2V manner is supported
    , MannerSupported2vStretch = 0x00000400 //1024

    /// Bit defines whether 2H manner is supported
    , MannerSupported2hStretch = 0x00000800 //2048

    /// Bit defines whether extended manner is supported
    , MannerSupportedExtended = 0x00001000 //4096

    /// Bit defines whether N and 1 Gpu is supported
    , MannerSupportedNStretch1Gpu = 0x00010000 //65536

    /// Bit defines whether N and N Gpu is supported
    , MannerSupportedNStretchNGpu = 0x00020000 //131072

    /// Bit defines whether reserved 2 is supported
    , MannerSupportedReserved2 = 0x00040000 //262144

    /// Bit defines whether reserved 3 is supported
    , MannerSupportedReserved3 = 0x00080000 //524288

    /// Bit defines whether projector type is supported
    , ShowTypeProjector = 0x00100000 //1048576

}

/// <summary>
/// Display Info structure declaration
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
public struct ADLDisplayInfo
{
    /// <summary>
    /// Zero based display index.
    /// </summary>
    public ADLDisplayID DisplayID;

    /// <summary>
    /// Controller index to which display is mapped
    /// </summary>
    public int DisplayControllerIndex;

    /// <summary>
    /// DisplayName.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst= ADL_MAX_PATH)]
    public string DisplayName;

    /// <summary>
    /// Dispaly manufacturer name.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst= ADL_MAX_PATH)]
    public string DisplayManufacturerName;

    /// <summary>
    /// Display type.
    /// </summary>
    public int DisplayType;

    /// <summary>
    /// Display Output Type.
    /// </summary>
    public int DisplayOutputType;

    /// <summary>
    /// Display connector type.
    /// </summary>
    public int DisplayConnector;

    /// <summary>
    /// Bit mask identifies whether the display is connected,mapped, its timing is
    /// overridden,...
    /// </summary>
    public int DisplayInfoMask;

    /// <summary>
    /// Bit mask identifies whether the display is connected, mapped, its timing is overridden,...
    /// </summary>
    public int DisplayInfoValue;
}

/// <summary>
/// \brief Adapter adapter on which a display is mapped
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLDisplayMap
{
    /// <summary>
    /// Display Map index
    /// </summary>
    /// \nosubgrouping 
    private readonly int DisplayMapIndex;

    /// <summary>
    /// ADLMode without the currently assigned target masks.
    /// </summary>
    private ADLMode DisplayMode;

    /// <summary>
    /// Total number of targets on this mode
    /// </summary>
    private readonly int NumOfDisplayTarget;

    /// <summary>
    /// First array index in the ADLDisplayTarget array which beloings to this mode.
    /// </summary>
    private readonly int FirstDisplayTargetArrayIndex;

    /// <summary>
    /// Bit field of current supported feature for the diaply mode
    /// </summary>
    private readonly int DisplayMapMask;

    /// <summary>
    /// Bit field of current applied feature for the diaply mode
    /// </summary>
    private readonly int DisplayMapValue;
}
/// <summary>
/// ADLDisplayProperty Structure
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLDisplayProperty
{
    /// <summary>
    /// Size of the structure.
    /// </summary>
    internal int Size;

    /// <summary>
    /// Display Property type
    /// </summary>
    internal int PropertyType;

    /// <summary>
    /// Display Expansion Mode
    /// </summary>
    internal int ExpansionMode;

    /// <summary>
    /// Display Property Support value
    /// </summary>
    internal int Support;

    /// <summary>
    /// Display Property Current Value
    /// </summary>
    internal int Current;

    /// <summary>
    /// Display Property Default Value
    /// </summary>
    internal int Default;
}
/// <summary>
/// ADLDisplayTarget structure
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLDisplayTarget
{
    /// <summary>
    /// active display in this mode
    /// </summary>
    private ADLDisplayID DisplayID;

    /// <summary>
    /// target in this display
    /// </summary>
    private readonly int DisplayMapIndex;

    /// <summary>
    /// Supported features for the display mode.
    /// </summary>
    private readonly int DisplayTargetMask;

    /// <summary>
    /// Current bit is the feature mask
    /// </summary>
    private readonly int DisplayTargetValue;
}

/// <summary>
///ADLFanSpeedInfo
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLFanSpeedInfo
{
    /// <summary>
    /// Size of the structure
    /// </summary>
    public int Size;
    /// <summary>
    /// Query valid fan speed info on current ADL adapter, it includes 4 bits, as follows, other bits are not defined
    /// </summary>
    public int Flags;
    /// <summary>
    /// Min percent
    /// </summary>
    public int MinPercent;
    /// <summary>
    /// Max percent
    /// </summary>
    public int MaxPercent;
    /// <summary>
    /// Min RPM
    /// </summary>
    public int MinRPM;
    /// <summary>
    /// Max RPM
    /// </summary>
    public int MaxRPM;
}

/// <summary>
///ADLFanSpeedValue
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLFanSpeedValue
{
    /// <summary>
    /// Must be set to sizeof( ADLFanSpeedValue )
    /// </summary>
    public int Size;
    /// <summary>
    /// Indicates the way fan speed is expressed. For example SpeedType=ADL_DL_FANCTRL_SPEED_TYPE_RPM indicates that fan speed is expressed in Rotations Per Minute. If SpeedType=ADL_DL_FANCTRL_SPEED_TYPE_PERCENT fan speed is expressed as percentage of maximum.
    /// </summary>
    public int SpeedType;
    /// <summary>
    /// The fan speed value. Units are RPM or percent depending on the SpeedType value.
    /// </summary>
    public int FanSpeed;
    /// <summary>
    /// \ref define_fanctrl_flags "ADL_DL_FANCTRL_FLAG_USER_DEFINED_SPEED" indicates that fan speed is set by end user. Parameter is optional. Default value is zero.
    /// </summary>
    public int Flags;
}

/// <summary>
///	Represents display memory information.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLMemoryInfo
{
    /// <summary>
    /// Memory size in bytes.
    /// </summary>
    public long MemorySize;

    /// <summary>
    /// Memory type in string format.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string MemoryType;

    /// <summary>
    /// Memory bandwidth in Mbytes/s.
    /// </summary>
    public long MemoryBandwidth;
}
