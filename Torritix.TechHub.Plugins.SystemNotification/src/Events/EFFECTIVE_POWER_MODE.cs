/*
 * Lists effective power modes with explicit values 0 through 6, so each name keeps a fixed numeric
 * value.
 */
namespace Torritix.TechHub.Plugins.SystemNotification.Events;

public enum EFFECTIVE_POWER_MODE
{
    EffectivePowerModeBatterySaver = 0,
    EffectivePowerModeBetterBattery = 1,
    EffectivePowerModeBalanced = 2,
    EffectivePowerModeHighPerformance = 3,
    EffectivePowerModeMaxPerformance = 4,
    EffectivePowerModeGameMode = 5,
    EffectivePowerModeMixedReality = 6,
}
