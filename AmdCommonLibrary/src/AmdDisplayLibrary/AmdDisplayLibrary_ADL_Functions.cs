using System.Runtime.InteropServices;

namespace AmdDisplayLibrary;

/// <summary>
/// ADL's memory allocation callback: ADL calls it for every buffer it hands back to the caller.
/// </summary>
public delegate nint USER_Main_Memory_Alloc_Func(int size);

internal delegate AdlStatus ADL_Main_Control_Create_Func(USER_Main_Memory_Alloc_Func callback, int enumConnectedAdapters);
internal delegate AdlStatus ADL_Main_Control_Destroy_Func();
internal delegate AdlStatus ADL_Graphics_Versions_Get_Func(out ADLVersionsInfo versionsInfo);
internal delegate AdlStatus ADL_Adapter_NumberOfAdapters_Get_Func([In, Out] ref int numAdapters);
internal delegate AdlStatus ADL_Adapter_AdapterInfo_Get_Func(nint info, int inputSize);
internal delegate AdlStatus ADL_Adapter_Active_Get_Func(int adapterIndex, [In, Out] ref int status);
internal delegate AdlStatus ADL_Adapter_VideoBiosInfo_Get_Func(int adapterIndex, [In, Out] ref ADLBiosInfo biosInfo);
internal delegate AdlStatus ADL_Adapter_MemoryInfo_Get_Func(int adapterIndex, [In, Out] ref ADLMemoryInfo memoryInfo);
internal delegate AdlStatus ADL_Overdrive_Caps_Func(int adapterIndex, out int supported, out int enabled, out int version);
internal delegate AdlStatus ADL_Overdrive5_Temperature_Get_Func(int adapterIndex, int thermalControllerIndex, [In, Out] ref ADLTemperature temperature);
internal delegate AdlStatus ADL_Overdrive5_FanSpeedInfo_Get_Func(int adapterIndex, int thermalControllerIndex, [In, Out] ref ADLFanSpeedInfo fanSpeedInfo);
internal delegate AdlStatus ADL_Overdrive5_FanSpeed_Get_Func(int adapterIndex, int thermalControllerIndex, [In, Out] ref ADLFanSpeedValue fanSpeedValue);
internal delegate AdlStatus ADL_Overdrive5_CurrentActivity_Get_Func(int adapterIndex, [In, Out] ref ADLPMActivity activity);
internal delegate AdlStatus ADL_Overdrive5_ODParameters_Get_Func(int adapterIndex, out ADLODParameters odParameters);
