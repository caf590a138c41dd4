using System.Linq.Expressions;
using System.Runtime.InteropServices;

namespace AmdDisplayLibrary;

/// <summary>
/// The ADL entry points of atiadlxx.dll as delegates; ResolveDelegates binds them, and every ADL call goes through
/// them.
/// </summary>
internal static class AdlDelegator
{
    private const string AdlLibrary = "atiadlxx.dll";

    internal static ADL_Main_Control_Create_Func ADL_Main_Control_Create;
    internal static ADL_Main_Control_Destroy_Func ADL_Main_Control_Destroy;
    internal static ADL2_Main_Control_Create_Func ADL2_Main_Control_Create;
    internal static ADL2_Main_Control_Destroy_Func ADL2_Main_Control_Destroy;
    internal static ADL_Graphics_Versions_Get_Func ADL_Graphics_Versions_Get;
    internal static ADL_Adapter_NumberOfAdapters_Get_Func ADL_Adapter_NumberOfAdapters_Get;
    internal static ADL_Adapter_AdapterInfo_Get_Func ADL_Adapter_AdapterInfo_Get;
    internal static ADL_Adapter_Active_Get_Func ADL_Adapter_Active_Get;
    internal static ADL_Adapter_VideoBiosInfo_Get_Func ADL_Adapter_VideoBiosInfo_Get;
    internal static ADL_Adapter_MemoryInfo_Get_Func ADL_Adapter_MemoryInfo_Get;
    internal static ADL2_Display_DisplayInfo_Get_Func ADL2_Display_DisplayInfo_Get;
    internal static ADL_Overdrive_Caps_Func ADL_Overdrive_Caps;
    internal static ADL_Overdrive5_Temperature_Get_Func ADL_Overdrive5_Temperature_Get;
    internal static ADL_Overdrive5_FanSpeedInfo_Get_Func ADL_Overdrive5_FanSpeedInfo_Get;
    internal static ADL_Overdrive5_FanSpeed_Get_Func ADL_Overdrive5_FanSpeed_Get;
    internal static ADL_Overdrive5_CurrentActivity_Get_Func ADL_Overdrive5_CurrentActivity_Get;
    internal static ADL_Overdrive5_ODParameters_Get_Func ADL_Overdrive5_ODParameters_Get;

    /// <summary>
    /// Loads atiadlxx.dll and binds each delegate to the export of its name; throws when the library or an export is
    /// missing.
    /// </summary>
    internal static void ResolveDelegates()
    {
        var library = NativeLibrary.Load(AdlLibrary);
        T Bind<T>(string name) where T : Delegate => Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));

        ADL_Main_Control_Create = Bind<ADL_Main_Control_Create_Func>(nameof(ADL_Main_Control_Create));
        ADL_Main_Control_Destroy = Bind<ADL_Main_Control_Destroy_Func>(nameof(ADL_Main_Control_Destroy));
        ADL2_Main_Control_Create = Bind<ADL2_Main_Control_Create_Func>(nameof(ADL2_Main_Control_Create));
        ADL2_Main_Control_Destroy = Bind<ADL2_Main_Control_Destroy_Func>(nameof(ADL2_Main_Control_Destroy));
        ADL_Graphics_Versions_Get = Bind<ADL_Graphics_Versions_Get_Func>(nameof(ADL_Graphics_Versions_Get));
        ADL_Adapter_NumberOfAdapters_Get = Bind<ADL_Adapter_NumberOfAdapters_Get_Func>(nameof(ADL_Adapter_NumberOfAdapters_Get));
        ADL_Adapter_AdapterInfo_Get = Bind<ADL_Adapter_AdapterInfo_Get_Func>(nameof(ADL_Adapter_AdapterInfo_Get));
        ADL_Adapter_Active_Get = Bind<ADL_Adapter_Active_Get_Func>(nameof(ADL_Adapter_Active_Get));
        ADL_Adapter_VideoBiosInfo_Get = Bind<ADL_Adapter_VideoBiosInfo_Get_Func>(nameof(ADL_Adapter_VideoBiosInfo_Get));
        ADL_Adapter_MemoryInfo_Get = Bind<ADL_Adapter_MemoryInfo_Get_Func>(nameof(ADL_Adapter_MemoryInfo_Get));
        ADL2_Display_DisplayInfo_Get = Bind<ADL2_Display_DisplayInfo_Get_Func>(nameof(ADL2_Display_DisplayInfo_Get));
        ADL_Overdrive_Caps = Bind<ADL_Overdrive_Caps_Func>(nameof(ADL_Overdrive_Caps));
        ADL_Overdrive5_Temperature_Get = Bind<ADL_Overdrive5_Temperature_Get_Func>(nameof(ADL_Overdrive5_Temperature_Get));
        ADL_Overdrive5_FanSpeedInfo_Get = Bind<ADL_Overdrive5_FanSpeedInfo_Get_Func>(nameof(ADL_Overdrive5_FanSpeedInfo_Get));
        ADL_Overdrive5_FanSpeed_Get = Bind<ADL_Overdrive5_FanSpeed_Get_Func>(nameof(ADL_Overdrive5_FanSpeed_Get));
        ADL_Overdrive5_CurrentActivity_Get = Bind<ADL_Overdrive5_CurrentActivity_Get_Func>(nameof(ADL_Overdrive5_CurrentActivity_Get));
        ADL_Overdrive5_ODParameters_Get = Bind<ADL_Overdrive5_ODParameters_Get_Func>(nameof(ADL_Overdrive5_ODParameters_Get));
    }

    /// <summary>
    /// ADL codes from zero up are successes.
    /// </summary>
    internal static bool IsSucceeded(AdlStatus status) => status >= AdlStatus.Ok;

    /// <summary>
    /// The name of the member the expression reads, for log lines: Name(() => info.DriverVersion) is "DriverVersion".
    /// </summary>
    internal static string Name<T>(Expression<Func<T>> member) => ((MemberExpression)member.Body).Member.Name;
}
