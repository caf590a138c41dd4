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
        ErrorEnum SetUsttInformation(ThermalModeEnum newValue, ThermalModeEnum aacValue = ThermalModeEnum.NotApplicableMode);
        PeakShift GetPeakShiftInformation();
        ErrorEnum SetPeakShiftInformation(PeakShift newValue);
        System.Collections.Generic.IList<ScreenTimeStatistic> GetScreenTimeStatistics(System.Int32 durationInDays);
        KeyboardIlluminationFeatureInformation GetKeyboardIlluminationFeatureInformation();
        KeyboardIlluminationCurrentState GetKeyboardIlluminationCurrentState();
    }

    public partial class AdvancedChargeMode
    {
    }

    public enum BatteryChargeModeEnum
    {
        AdvancedCharge = 7,
        Auto = 4,
        BIOSLockedDueToAdvancedChargingMode = 9,
        Custom = 5,
        Express = ExpressCharge,
        ExpressCharge = 2,
        PrimAC = PrimAC_BatBaseOnly,
        PrimAC_BatBaseOnly = 3,
        PrimAC_RemainingCapacity = 6,
        Standard = 1,
        WarrantyLocked = 8,
    }

    public partial class BatteryHealth
    {
    }

    public partial class BatteryInformation
    {
    }

    public partial class BatteryProperty
    {
    }

    public partial class BatteryReport
    {
    }

    public enum ErrorEnum
    {
        BIOSError = -10,
        Err_Denied = -8,
        Err_GenericFailure = -1,
        Err_InvalidInput = -4,
        Err_InvalidMode = -11,
        Err_NoResult = -3,
        Err_NotSupported = -12,
        Err_NullInput = -7,
        Err_Success = 0,
        Err_Unknown = -9,
        Err_UnsupportedClass = -2,
        Err_UnsupportedEntry = -5,
        Err_UnsupportedFunction = -6,
        InternalError = -13,
        NOERROR = 0,
        NoError = 0,
        Success = 0,
        TorritixSmbiosError = -14,
    }

    public enum FanFailureModesEnum
    {
        Disabled = 3,
        Inactive = 0,
        NoFailure = 2,
        Normal = 1,
    }

    public partial class KeyboardIlluminationCurrentState
    {
    }

    public partial class KeyboardIlluminationFeatureInformation
    {
    }

    public partial class PeakShift
    {
    }

    public partial class ScreenTimeStatistic
    {
    }

    public enum ThermalModeEnum
    {
        Balanced = Optimized,
        Comfort = 0x20,
        Cool = 0x02,
        NotApplicableMode = 0xFF,
        NotSupported = 0,
        OSControl = 0x10,
        Optimized = 0x01,
        PerfOptimized = 0x40,
        Performance = UltraPerformance,
        Quiet = 0x04,
        UltraPerformance = 0x08,
    }

    public partial class ThermalTables
    {
    }
}
