using System;
using System.Runtime.InteropServices;
using static Torritix.TechHub.Plugins.NvidiaGraphicApi;

namespace Torritix.TechHub.Plugins
{
    public struct NvDisplayHandle
    {
        public IntPtr ptr;
    }

    public struct NvPhysicalGpuHandle
    {
        public IntPtr ptr;
    }

    /// <summary>
    /// Pack = 8 together with the ByValArray sizes fixes the native layout the driver writes into,
    /// so fields must not be reordered, added or resized.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvClocks
    {
        /// <summary> Used to version this structure. </summary>
        public uint Version;

        /// <summary>
        /// Fixed-length buffer, so the array assigned before a call must hold exactly 288 entries
        /// or marshalling fails; the retriever reads indexes 0, 8 and 30 from it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 288)]
        public uint[] Clock;
    };

    /// <summary>
    /// When the Type field is NVAPI_COOLER_TYPE_FAN, the Controller field defines the type of the fan controller.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvCooler
    {
        public int Type;
        public int Controller;
        ///<summary>
        /// Minimum default cooler level percentage
        ///</summary>
        public int DefaultMin;
        ///<summary>
        /// Maximum default cooler level percentage
        ///</summary>
        public int DefaultMax;
        ///<summary>
        /// Minimum current cooler level percentage
        ///</summary>
        public int CurrentMin;
        ///<summary>
        /// Maximum current cooler level percentage
        ///</summary>
        public int CurrentMax;
        ///<summary>
        /// Current cooler level in percentage.  If the cooler has discrete levels, this is set with the current level.
        ///</summary>
        public int CurrentLevel;
        ///<summary>
        /// Unknown
        ///</summary>
        public int DefaultPolicy;
        ///<summary>
        /// Unknown
        ///</summary>
        public int CurrentPolicy;

        public int Target;
        public int ControlType;
        public int Active;
    };

    /// <summary>
    /// Used to define the cooler target
    /// </summary>
    public enum NvCoolerTarget
    {
        /// <summary>Undefined</summary>
        None = 0,
        /// <summary>GPU</summary>
        Gpu = 1,
        /// <summary>Mem</summary>
        Memory = 2,
        /// <summary>PSU</summary>
        PowerSupply = 4,
        /// <summary>
        /// Combines the three flags as 1 | 2 | 4 = 7, so one cooler query covers every target.
        /// </summary>
        All = Gpu | Memory | PowerSupply
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvDisplayDriverMemoryInfo
    {
        public uint Version;

        /// <summary>
        /// Provides information on dedicated GPU memory, non-dedicated GPU memory, shared system memory, and current availability of dedicated GPU memory.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public uint[] Values;
    };

    // NVIDIA Driver version
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvDisplayDriverVersion
    {
        public uint Version;                                                 /* Structure version */
        public uint DriverVersion;                                           /* Driver version */
        public uint BldChangeListNum;                                        /* Deprecated, use version >= 2*/
        /// <summary>
        /// ByValTStr truncates to 64 characters including the terminator, and the two strings must
        /// stay after the three uint fields for the layout to match.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string BuildBranch;      /* Build branch string */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Adapter;          /* Adapter string */
    };

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvDynamicPstatesInfo
    {
        public uint Version;
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public NvUtilizationDomain[] UtilizationDomains;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvDynamicPstatesInfoEx
    {
        public uint Version;
        public uint Flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public NvUtilizationDomainEx[] UtilizationDomains;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvFanCoolersStatus
    {
        public uint Version;
        public uint Count;
        public ulong Reserved1;
        public ulong Reserved2;
        public ulong Reserved3;
        public ulong Reserved4;

        /// <summary>
        /// Always 32 slots marshalled whatever Count says; only entries below Count carry data.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        internal NvFanCoolersStatusItem[] Items;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvFanCoolersStatusItem
    {
        public uint Type;
        public uint CurrentRpm;

        // item level: 0-100
        public uint CurrentMinLevel;
        public uint CurrentMaxLevel;
        public uint CurrentLevel;

        public uint Reserved1;
        public uint Reserved2;
        public uint Reserved3;
        public uint Reserved4;
        public uint Reserved5;
        public uint Reserved6;
        public uint Reserved7;
        public uint Reserved8;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGPUCoolerLevels
    {
        public uint Version;
        /// <summary>
        /// Each NvLevel is two ints, so this array takes 20 * 8 = 160 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public NvLevel[] Levels;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGPUCoolerSettings
    {
        /// <summary> Structure version. </summary>
        public uint Version;

        /// <summary> The number of coolers in the Cooler array. </summary>
        public uint Count;

        /// <summary> Data for the tested coolers. </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public NvCooler[] Cooler;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGPUThermalSettings
    {
        /// <summary> Version. </summary>
        public uint Version;

        /// <summary> Number of sensors. </summary>
        public uint Count;

        /// <summary> Array of sensors.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public NvSensor[] Sensor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGpuClockFrequencies
    {
        public uint Version;       // structure version
        /// <summary>
        /// The caller picks what to fetch here, so the same structure returns current, base or
        /// boost frequencies depending on this field.
        /// </summary>
        public uint ClockType;     // 0 = Current Freq; 1 = Base Clock; 2 = Boost Clock.

        /// <summary>
        /// Indexed by NvGpuPublicClockId values, so slot 0 is graphics and slot 4 is memory.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public NvGpuClockFrequenciesDomain[] FrequentDomains;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvGpuClockFrequenciesDomain
    {
        /// <summary>
        /// A managed bool marshals as a 4-byte Win32 BOOL by default, which keeps each domain at 8
        /// bytes.
        /// </summary>
        public bool Present;
        public int Frequency;
    }

    public enum NvGpuClockFrequenciesClockType
    {
        CurrentFreq = 0,
        BaseClock = 1,
        BoostClock = 2,
        TypeTotal = 3
    }

    /// <summary>
    /// ClockUndefined and ClockGraphics share the value 0, so both names index the same array slot.
    /// </summary>
    public enum NvGpuPublicClockId
    {
        /// <summary>Undefined</summary>
        ClockUndefined = 0,
        /// <summary>Graphics</summary>
        ClockGraphics = 0,
        /// <summary>Memory</summary>
        ClockMemory = 4,
        /// <summary>Processor</summary>
        ClockPRocessor = 7
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvLevel
    {
        public int Level;
        public int Policy;
    };

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvSensor
    {
        public NvThermalController Controller;
        public uint DefaultMinTemp;
        public uint DefaultMaxTemp;
        /// <summary>
        /// Read as a uint and then cast to int when it is reported as degrees Celsius.
        /// </summary>
        public uint CurrentTemp;
        public NvThermalTarget Target;
    }
}
