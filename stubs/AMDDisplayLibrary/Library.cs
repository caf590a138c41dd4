// Stands in for the managed binding over AMD's Display Library (ADL, atiadlxx.dll) that 089's LibManager lists
// adapters with: the members LibManager calls, each a P/Invoke to the ADL2 export of that name. Without the DLL
// (here) the first call throws DllNotFoundException, which LibManager catches.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace AMDDisplayLibrary;

public static class ADLDefines
{
    public const int ADL_MAX_PATH = 256;
    public const int ADL_MAX_ADAPTERS = 250;
}

public enum ADLResults
{
    ADL_SUCCESS = 0,
    ADL_ERR = -1,
}

[Flags]
public enum ASICType
{
    ASIC_UNDEFINED = 0,
    ASIC_DISCRETE = 1 << 0,
    ASIC_INTEGRATED = 1 << 1,
}

/// <summary>One ADL adapter entry; ADL reports AMD's vendor id as 1002.</summary>
public class AdapterInfo
{
    public int adapterIndex;
    public int busNumber;
    public int vendorId;
    public bool exist;
    public string adapterName;
}

public class Library
{
    private const string Dll = "atiadlxx.dll";

    private delegate IntPtr MemoryAllocFunc(int size);

    // ADL allocates the buffers it hands back through this; static, so it outlives every context.
    private static readonly MemoryAllocFunc Allocate = Marshal.AllocCoTaskMem;

    private IntPtr _context;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct NativeAdapterInfo
    {
        public int Size;
        public int AdapterIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLDefines.ADL_MAX_PATH)] public string Udid;
        public int BusNumber;
        public int DeviceNumber;
        public int FunctionNumber;
        public int VendorId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLDefines.ADL_MAX_PATH)] public string AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLDefines.ADL_MAX_PATH)] public string DisplayName;
        public int Present;
        public int Exist;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLDefines.ADL_MAX_PATH)] public string DriverPath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLDefines.ADL_MAX_PATH)] public string DriverPathExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADLDefines.ADL_MAX_PATH)] public string PnpString;
        public int OsDisplayIndex;
    }

    [DllImport(Dll)] private static extern int ADL2_Main_Control_Create(MemoryAllocFunc callback, int enumConnectedAdapters, out IntPtr context);
    [DllImport(Dll)] private static extern int ADL2_Adapter_NumberOfAdapters_Get(IntPtr context, out int numAdapters);
    [DllImport(Dll)] private static extern int ADL2_Adapter_AdapterInfo_Get(IntPtr context, IntPtr info, int inputSize);
    [DllImport(Dll)] private static extern int ADL2_Adapter_ASICFamilyType_Get(IntPtr context, int adapterIndex, out int asicTypes, out int valids);
    [DllImport(Dll)] private static extern int ADL2_Overdrive_Caps(IntPtr context, int adapterIndex, out int supported, out int enabled, out int version);

    public bool Initialize() => ADL2_Main_Control_Create(Allocate, 1, out _context) == (int)ADLResults.ADL_SUCCESS;

    public ADLResults Adapter_AdapterInfo_Get(out AdapterInfo[] adapters)
    {
        adapters = [];
        var result = (ADLResults)ADL2_Adapter_NumberOfAdapters_Get(_context, out var count);
        if (result != ADLResults.ADL_SUCCESS || count <= 0)
        {
            return result;
        }

        var size = Marshal.SizeOf<NativeAdapterInfo>();
        var buffer = Marshal.AllocCoTaskMem(size * count);
        try
        {
            result = (ADLResults)ADL2_Adapter_AdapterInfo_Get(_context, buffer, size * count);
            adapters = [.. Enumerable.Range(0, count)
                .Select(i => Marshal.PtrToStructure<NativeAdapterInfo>(buffer + i * size))
                .Select(a => new AdapterInfo { adapterIndex = a.AdapterIndex, busNumber = a.BusNumber, vendorId = a.VendorId, exist = a.Exist != 0, adapterName = a.AdapterName })];
            return result;
        }
        finally
        {
            Marshal.FreeCoTaskMem(buffer);
        }
    }

    public ADLResults Adapter_ASICFamilyType_Get(int adapterIndex, out ASICType asicTypes, out ASICType valids)
    {
        var result = (ADLResults)ADL2_Adapter_ASICFamilyType_Get(_context, adapterIndex, out var types, out var valid);
        (asicTypes, valids) = ((ASICType)types, (ASICType)valid);
        return result;
    }

    public ADLResults Overdrive_Caps(int adapterIndex, out int supported, out int enabled, out int version)
        => (ADLResults)ADL2_Overdrive_Caps(_context, adapterIndex, out supported, out enabled, out version);
}
