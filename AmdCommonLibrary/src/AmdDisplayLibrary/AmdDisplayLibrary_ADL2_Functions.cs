using System.Runtime.InteropServices;
using static AMDDisplayLibrary.ADLDefines;

namespace AmdDisplayLibrary;

///<param name="lpInfo">Variable used by ADL to return adapter information. ADL will allocate memory. Use function @ref ADL2_Adapter_NumberOfAdapters_Get to retrieve the number of adapters.</param>
///<param name="iInputSize">The size of ADLAdapterInfo buffer</param>
internal delegate AdlStatus ADL2_Adapter_AdapterInfo_Get_Func(nint context, [In, Out]ref ADLAdapterInfo lpInfo, int inputSize);

/// <summary>
/// Retrieves the total number of adapters available in the system.
/// </summary>
///<param name="iNumAdapters">Total number of adapters.</param>
internal delegate AdlStatus ADL2_Adapter_NumberOfAdapters_Get_Func(nint context, [In, Out] ref int numAdapters);

/// <summary>
/// Retrieves the adapter index of the primary adapter.
/// </summary>
///<param name="iPrimaryAdapterIndex">Adapter index of the primary adapter.</param>
internal delegate AdlStatus ADL2_Adapter_Primary_Get_Func(nint context, [In, Out] ref int primaryAdapterIndex);

/// <summary> 
/// \brief Retrieves the number of display connections and the DisplayInfo information.
/// \param[in] iAdapterIndex The ADL index of the adapter include the display in question.
/// \param[out] numDisplays Number of display connections pointed to by lpDisplayInfo.
/// \param[in] forceDetect Force display detection. \ref ADL_TRUE to do the force detection or not. \ref ADL_FALSE is recommended for normal cases.
/// \details : When this function is called by an application, ADL allocates memory for this call. This memory must be released by the application.
/// </summary>
internal delegate AdlStatus ADL2_Display_DisplayInfo_Get_Func(nint context, int adapterIndex, [In, Out] ref int numDisplays, out nint diaplayInfoBuffer, int forceDetect);

/// <summary>
/// \brief Retrieves adapter information.
/// \param[in] iAdapterIndex The ADL index of the adapter that reports a specific value.
/// \param[out] lpValue Specifies the address that receives the active status.
/// \details ADL_TRUE means active, ADL_FALSE means disactive.
/// </summary>
internal delegate AdlStatus ADL2_Adapter_Active_Get_Func(nint context, int adapterIndex, [In, Out] ref int active);
/// <summary>
/// ADL allocates the returned buffer; the caller owns and must release it.
/// </summary>
internal delegate AdlStatus ADL2_Adapter_AdapterInfoX4_Get_Func(nint context, int adapterIndex, [In, Out] ref int numAdapters, out nint adapterInfoBuffer);
internal delegate AdlStatus ADL2_Adapter_RegValueInt_Get_Func(nint context, int adapterIndex, int driverPathOption, nint subKey, nint keyName, [In, Out] ref int keyValue);
/// <summary>
/// The caller supplies the buffer at kyValue with its size in iSize; the native side writes the
/// string into it.
/// </summary>
internal delegate AdlStatus ADL2_Adapter_RegValueString_Get_Func(nint context, int adapterIndex, int driverPathOption, nint subKey, nint keyName, int iSize, nint kyValue);
internal delegate AdlStatus ADL2_Chill_Settings_Get_Func(nint context, int adapterIndex, [In, Out] ref int enabled);
internal delegate AdlStatus ADL2_DFP_GPUScalingEnable_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int support, [In, Out] ref int current, [In, Out] ref int defaultValue);
internal delegate AdlStatus ADL2_DisplayPixelFormatDefault_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int pixelFormat);
internal delegate AdlStatus ADL2_Display_ColorDepth_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int colorDepth);
internal delegate AdlStatus ADL2_Display_ColorTemperatureSource_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int source);
internal delegate AdlStatus ADL2_Display_Color_Get_Func(nint context, int adapterIndex, int displayIndex, int colorType, [In, Out] ref int currentColor, [In, Out] ref int defaultColor, [In, Out] ref int min, [In, Out] ref int max, [In, Out] ref int step);
/// <summary>
/// Refresh rates come back in micro-hertz, so 60 Hz reads as 60000000.
/// </summary>
internal delegate AdlStatus ADL2_Display_FreeSyncState_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int currentState, [In, Out] ref int defaultState, [In, Out] ref int minRefreshRateInMicroHz, [In, Out] ref int maxRefreshRateInMicroHz);
internal delegate AdlStatus ADL2_Display_ImageExpansion_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int support, [In, Out] ref int current, [In, Out] ref int defaultValue);
internal delegate AdlStatus ADL2_Display_PixelFormat_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int pixelFormat);
internal delegate AdlStatus ADL2_Display_PreservedAspectRatio_Get_Func(nint context, int adapterIndex, int displayIndex, [In,Out]ref int support, [In, Out] ref int current, [In, Out] ref int defaultValue);
internal delegate AdlStatus ADL2_Display_Property_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref ADLDisplayProperty displayProperty);
internal delegate AdlStatus ADL2_Display_SupportedColorDepth_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int colorDepth);
internal delegate AdlStatus ADL2_Display_SupportedPixelFormat_Get_Func(nint context, int adapterIndex, int displayIndex, [In, Out] ref int pixelFormat);
/// <summary>
/// Every ADL2 call takes the context this returns; the callback is what ADL uses to allocate
/// buffers it hands back, so it must stay reachable while the context lives.
/// </summary>
internal delegate AdlStatus ADL2_Main_Control_Create_Func(USER_Main_Memory_Alloc_Func callback, int enumConnectedAdapters, out nint context);
/// <summary>
/// Ends the context from Create; no ADL2 call may use it afterwards.
/// </summary>
internal delegate AdlStatus ADL2_Main_Control_Destroy_Func(nint context);
/// <summary>
/// The value is returned in the unit and scale ADL defines for the requested power type.
/// </summary>
internal delegate AdlStatus ADL2_Overdrive6_CurrentPower_Get_Func(nint context, int adapterIndex, ADLODNCurrentPowerType powerType, out int currentValue);
internal delegate AdlStatus ADL2_OverdriveN_Temperature_Get_Func(nint context, int adapterIndex, ADLODNTemperatureType temperatureType, out int temperature);
internal delegate AdlStatus ADL2_TurboSyncSupport_Get_Func(nint context, int adapterIndex, [In, Out] ref int turboSyncSupported);
