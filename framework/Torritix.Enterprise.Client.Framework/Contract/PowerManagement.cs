using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    public interface IPowerManagement : IContract
    {
        System.Collections.Generic.IList<BatteryInformation> GetAllBatteryInformation();
        BatteryHealth GetBatteryHealthInformation(System.Int32 systemIndex);
        BatteryProperty GetBatteryProperty(System.Int32 systemIndex);
        BatteryReport GetBatteryReport(System.Int32 systemIndex);
        System.Boolean IsSystemPluggedIn();
        ErrorEnum EnableAdvancedCharge(System.Boolean enabled);
        ErrorEnum SetBatteryAdvancedChargeMode(AdvancedChargeMode advancedChargeMode);
        ErrorEnum SetBatteryChargingMode(BatteryChargeModeEnum mode, System.Int32 systemIndex);
        ErrorEnum SetBatteryCustomChargingMode(System.Int32 systemIndex, System.Int32 startChargingLimit, System.Int32 stopChargingLimit);
        ThermalTables GetUsttInformation();
        ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum aacValue);
        PeakShift GetPeakShiftInformation();
        ErrorEnum SetPeakShiftInformation(PeakShift newValue);
        System.Collections.Generic.IList<ScreenTimeStatistic> GetScreenTimeStatistics(System.Int32 durationInDays);
        KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation();
        KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState();
    }

    public class AdvancedChargeMode
    {
    }

    public enum BatteryChargeModeEnum
    {
        AdvancedCharge,
        Auto,
        BIOSLockedDueToAdvancedChargingMode,
        Custom,
        Express,
        ExpressCharge,
        PrimAC,
        PrimAC_BatBaseOnly,
        PrimAC_RemainingCapacity,
        Standard,
        WarrantyLocked,
    }

    public class BatteryHealth
    {
    }

    public class BatteryInformation
    {
    }

    public class BatteryProperty
    {
    }

    public class BatteryReport
    {
    }

    public enum ErrorEnum
    {
        Err_Denied,
        Err_GenericFailure,
        Err_InvalidInput,
        Err_InvalidMode,
        Err_NoResult,
        Err_NotSupported,
        Err_NullInput,
        Err_Success,
        Err_Unknown,
        Err_UnsupportedClass,
        Err_UnsupportedEntry,
        Err_UnsupportedFunction,
        InternalError,
        NOERROR,
        NoError,
        Success,
        TorritixSmbiosError,
    }

    public enum FanFailureModesEnum
    {
        Disabled,
        Inactive,
        NoFailure,
        Normal,
    }

    public class KeyboardIlluminationCurrentState
    {
    }

    public class KeyboardIlluminationFeatureInformation
    {
    }

    public partial class PeakShift
    {
    }

    public class ScreenTimeStatistic
    {
    }

    public enum ThermalModeEnum
    {
        Balanced,
        Comfort,
        Cool,
        NotApplicableMode,
        NotSupported,
        Optimized,
        PerfOptimized,
        Quiet,
        UltraPerformance,
    }

    public class ThermalTables
    {
    }
}
