using System.Runtime.InteropServices;
using static AMDDisplayLibrary.ADLDefines;

namespace AmdDisplayLibrary;

/// <summary>
/// Driver and software versions.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct ADLVersionsInfo
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string DriverVersion;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string CatalystVersion;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL_MAX_PATH)]
    public string CatalystWebLink;
}

/// <summary>
/// A thermal controller reading, in thousandths of a degree Celsius.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ADLTemperature
{
    public int Size;
    public int Temperature;
}

/// <summary>
/// Current performance management activity: clocks in 10 kHz, Vddc in mV.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ADLPMActivity
{
    public int Size;
    public int EngineClock;
    public int MemoryClock;
    public int Vddc;
    public int ActivityPercent;
    public int CurrentPerformanceLevel;
    public int CurrentBusSpeed;
    public int CurrentBusLanes;
    public int MaximumBusLanes;
    public int Reserved;
}

/// <summary>
/// The range of one Overdrive parameter.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ADLODParameterRange
{
    public int Min;
    public int Max;
    public int Step;
}

/// <summary>
/// Overdrive 5 parameters: ranges of engine clock, memory clock and Vddc.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ADLODParameters
{
    public int Size;
    public int NumberOfPerformanceLevels;
    public int ActivityReportingSupported;
    public int DiscretePerformanceLevels;
    public int Reserved;
    public ADLODParameterRange EngineClock;
    public ADLODParameterRange MemoryClock;
    public ADLODParameterRange Vddc;
}

/// <summary>
/// A display mode.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ADLMode
{
    public int AdapterIndex;
    public ADLDisplayID DisplayID;
    public int XPos;
    public int YPos;
    public int XRes;
    public int YRes;
    public int ColourDepth;
    public float RefreshRate;
    public int Orientation;
    public int ModeFlag;
    public int ModeMask;
    public int ModeValue;
}

/// <summary>
/// The power an OverdriveN current-power query reads.
/// </summary>
public enum ADLODNCurrentPowerType
{
    ODN_GPU_TOTAL_POWER = 0,
    ODN_GPU_PPT_POWER,
    ODN_GPU_SOCKET_POWER,
    ODN_GPU_CHIP_POWER,
}

/// <summary>
/// The sensor an OverdriveN temperature query reads.
/// </summary>
public enum ADLODNTemperatureType
{
    CORE = 1,
    MEMORY = 2,
    VRM_CORE = 3,
    VRM_MEMORY = 4,
    LIQUID = 5,
    PLX = 6,
    HOTSPOT = 7,
}
