// Stands in for the NVIDIA API (NVAPI, nvapi64.dll) wrapper 003's NVIDIA graphic retriever binds to: the vendor DLL's
// entry points are reached through ids this tree does not hold, so no entry point is bound and the wrapper reports the
// library as not available, which the retriever handles (it returns no GPU). Compiled into 003's project, because the
// entry points' signatures take 003's NVAPI structures.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.TechHub.Plugins
{
    /// <summary>NvAPI_Status codes.</summary>
    public enum NvStatus
    {
        Ok = 0,
        Error = -1,
        LibraryNotFound = -2,
        NoImplementation = -3,
        ApiNotInitialized = -4,
        EndEnumeration = -7
    }

    public enum NvThermalController
    {
        Unknown = -1,
        None = 0,
        GpuInternal = 1
    }

    public enum NvThermalTarget
    {
        Unknown = -1,
        None = 0,
        Gpu = 1,
        Memory = 2,
        PowerSupply = 4,
        Board = 8,
        All = 15
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvUtilizationDomain
    {
        [MarshalAs(UnmanagedType.Bool)] public bool Present;
        public uint Percentage;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct NvUtilizationDomainEx
    {
        [MarshalAs(UnmanagedType.Bool)] public bool Present;
        public uint Percentage;
    }

    public class NvidiaGraphicApi
    {
        public delegate NvStatus EnumNvidiaDisplayHandleDelegate(int thisEnum, ref NvDisplayHandle displayHandle);
        public delegate NvStatus GetPhysicalGPUsFromDisplayDelegate(NvDisplayHandle displayHandle, [Out] NvPhysicalGpuHandle[] gpuHandles, out uint gpuCount);
        public delegate NvStatus EnumPhysicalGPUsDelegate([Out] NvPhysicalGpuHandle[] gpuHandles, out int gpuCount);
        public delegate NvStatus GetDisplayDriverMemoryInfoDelegate(NvDisplayHandle displayHandle, ref NvDisplayDriverMemoryInfo memoryInfo);
        public delegate NvStatus GetAllClockFrequenciesDelegate(NvPhysicalGpuHandle gpuHandle, ref NvGpuClockFrequencies clockFrequencies);
        public delegate NvStatus GetAllClocksDelegate(NvPhysicalGpuHandle gpuHandle, ref NvClocks clocks);
        public delegate NvStatus GetDynamicPstatesInfoExDelegate(NvPhysicalGpuHandle gpuHandle, ref NvDynamicPstatesInfoEx pstatesInfo);
        public delegate NvStatus GetDynamicPstatesInfoDelegate(NvPhysicalGpuHandle gpuHandle, ref NvDynamicPstatesInfo pstatesInfo);
        public delegate NvStatus GetThermalSettingsDelegate(NvPhysicalGpuHandle gpuHandle, int sensorIndex, ref NvGPUThermalSettings thermalSettings);
        public delegate NvStatus ClientFanCoolersGetStatusDelegate(NvPhysicalGpuHandle gpuHandle, ref NvFanCoolersStatus fanCoolersStatus);
        public delegate NvStatus GetCoolerSettingsDelegate(NvPhysicalGpuHandle gpuHandle, int coolerIndex, ref NvGPUCoolerSettings coolerSettings);
        public delegate NvStatus GetDriverAndBranchVersionDelegate(ref uint driverVersion, StringBuilder buildBranch);

        public bool IsAvailable { get; }
        public string FailureReason { get; } = "the NVIDIA API wrapper is a stand-in: no vendor library entry point is bound";

        // The entry points; null when the library does not export them.
        public EnumNvidiaDisplayHandleDelegate NvAPI_EnumNvidiaDisplayHandle { get; }
        public GetPhysicalGPUsFromDisplayDelegate NvAPI_GetPhysicalGPUsFromDisplay { get; }
        public EnumPhysicalGPUsDelegate NvAPI_EnumPhysicalGPUs { get; }
        public GetDisplayDriverMemoryInfoDelegate NvAPI_GetDisplayDriverMemoryInfo { get; }
        public GetAllClockFrequenciesDelegate NvAPI_Gpu_GetAllClockFrequencies { get; }
        public GetAllClocksDelegate NvAPI_GPU_GetAllClocks { get; }
        public GetDynamicPstatesInfoExDelegate NvAPI_GPU_GetDynamicPstatesInfoEx { get; }
        public GetDynamicPstatesInfoDelegate NvAPI_GPU_GetDynamicPstatesInfo { get; }
        public GetThermalSettingsDelegate NvAPI_GPU_GetThermalSettings { get; }
        public ClientFanCoolersGetStatusDelegate NvAPI_GPU_ClientFanCoolersGetStatus { get; }
        public GetCoolerSettingsDelegate NvAPI_GPU_GetCoolerSettings { get; }
        public GetDriverAndBranchVersionDelegate NvAPI_SYS_GetDriverAndBranchVersion { get; }

        // Structure versions: MAKE_NVAPI_VERSION(struct, 1), the structure size with the version in the high word.
        public uint DisplayDriverMemoryInfoVer { get; } = MakeVersion<NvDisplayDriverMemoryInfo>(1);
        public uint GpuClockFrequenciesVer { get; } = MakeVersion<NvGpuClockFrequencies>(1);
        public uint GpuClocksVer { get; } = MakeVersion<NvClocks>(1);
        public uint GpuDynamicPstatesInfoExVer { get; } = MakeVersion<NvDynamicPstatesInfoEx>(1);
        public uint GpuDynamicPstatesInfoVer { get; } = MakeVersion<NvDynamicPstatesInfo>(1);
        public uint GpuThermalSettingsVer { get; } = MakeVersion<NvGPUThermalSettings>(1);
        public uint GpuFanCoolersStatusVer { get; } = MakeVersion<NvFanCoolersStatus>(1);
        public uint GpuCoolerSettingsVer { get; } = MakeVersion<NvGPUCoolerSettings>(1);

        public NvStatus NvAPI_GPU_GetFullName(NvPhysicalGpuHandle gpuHandle, out string name)
        {
            name = null;
            return NvStatus.LibraryNotFound;
        }

        public NvStatus NvAPI_GPU_GetVbiosVersionString(NvPhysicalGpuHandle gpuHandle, out string biosVersion)
        {
            biosVersion = null;
            return NvStatus.LibraryNotFound;
        }

        private static uint MakeVersion<T>(int version) => (uint)Marshal.SizeOf<T>() | (uint)(version << 16);
    }
}
