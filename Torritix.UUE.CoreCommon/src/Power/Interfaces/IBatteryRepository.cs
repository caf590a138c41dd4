using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.Power.Interfaces;

/// <summary>
/// Battery queries return an array with one entry per battery present on the system.
/// </summary>
public interface IBatteryRepository
{
    /// <summary>
    /// Gets information about all batteries on system.
    /// </summary>
    /// <returns><see cref="IBatteryInfoModel"/> instances.</returns>
    IBatteryInfoModel[] GetAllBatteryInfo();

    /// <summary>
    /// Sets custom charge mode configuration.
    /// </summary>
    /// <param name="startChargingInPercentage">Time when charging should be started, in percentage.</param>
    /// <param name="endChargingInPercentage">Time when charging should be stopped, in percentage.</param>
    /// <param name="maximum">Maximum level in percentage of battery power for battery maintenance during sleep, ele default if settings is disabled.</param>
    /// <param name="minimum">Minimum level in percentage of battery power for battery maintenance during sleep, less than zero if settings is disabled.</param>
    /// <param name="deadBand">The dead band setting with a valid range of 3 - 6, and less than zero if settings is disabled.</param>
    /// <returns>Operation status.</returns>
    bool SetBatteryCustomChargeMode(int startChargingInPercentage, int endChargingInPercentage, int maximum, int minimum, int deadBand);

    /// <summary>
    /// Restoring BIOS Alerts if from UUE been disabled.
    /// </summary>
    void RestoreBiosAlerts();
    /// <summary>
    /// True when at least one BIOS alert has been turned off, so RestoreBiosAlerts has something to
    /// undo.
    /// </summary>
    bool AnyBiosAlertsDisabled();
    /// <summary>
    /// Restores this feature's settings to their defaults through the given settings store.
    /// </summary>
    void ResetConfiguration(IRepository repository);
}
