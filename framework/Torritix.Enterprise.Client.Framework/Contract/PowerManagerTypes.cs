using System;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManager
{
    // Types of the PowerManager contract, as its settings table (062), the Battery plugin (104) and DynamicCharge (044) use them.

    /// <summary>
    /// Battery charge mode; the positive values are the BIOS charging mode byte (class 8 advanced battery configuration).
    /// </summary>
    public enum ChargingModes
    {
        ChargeValidationFailed = -4,
        ChargeStateInvalid = -3,
        ChargeNotSupported = -2,
        Invalid = -1,
        ChargeNone = 0,
        ChargeStandard = 1,
        ChargeFast = 2,
        ChargeOptimized = 3,
        Auto = 4,
        Custom = 5,
    }

    /// <summary>
    /// Charge mode values that are no BIOS mode.
    /// </summary>
    public enum Behaviour
    {
        ChargingModeUnKnown = 0xFF,
    }

    /// <summary>
    /// Charging modes a battery supports (BIOS capability bits).
    /// </summary>
    [Flags]
    public enum BatteryCapability : uint
    {
        None = 0,
        StandardCharge = 0x01,
        ExpressCharge = 0x02,
        PredominatelyAcUse = 0x04,
        AutoMode = 0x08,
        CustomMode = 0x10,
        PermanentLongLifeMode = 0x20,
        AdvancedChargeMode = 0x40,
    }
}

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManager
{
    /// <summary>
    /// Windows effective power mode (EFFECTIVE_POWER_MODE of powersetting.h: the power slider overlay), under the names its users give it.
    /// </summary>
    public enum EffectivePowerMode
    {
        BatterySaver = 0,
        BetterBattery = 1,
        Balanced = 2,
        HighPerformance = 3,
        MaxPerformance = 4,
        GameMode = 5,
        MixedReality = 6,
        BestBattery = BatterySaver,
        PowerSavings = BetterBattery,
        Better_Battery = BetterBattery,
        BalancePower = Balanced,
        BestPerformance = MaxPerformance,
        Max_Performance = MaxPerformance,
    }
}
