using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.PowerPlugin.Core.Models;

namespace Torritix.UUE.PowerPlugin.Core.Interfaces;

/// <summary>
/// This interface will responsible to set the dynamic charge/custom charge settings.
/// </summary>
public interface IBatterySettings
{
    /// <summary>
    /// Gets or sets a value indicating whether [dynamic charge enabled].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [dynamic charge enabled]; otherwise, <c>false</c>.
    /// </value>
    bool DynamicChargeEnabled { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is dynamic charge locked.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is dynamic charge locked; otherwise, <c>false</c>.
    /// </value>
    bool IsDynamicChargeLocked { get; }

    /// <summary>
    /// Gets the dynamic charge plugin status.
    /// </summary>
    /// <value>
    /// The dynamic charge plugin status.
    /// </value>
    DynamicChargeStatus DynamicChargePluginStatus { get; }

    /// <summary>
    /// Gets or sets a value indicating whether [intelligent battery extender enabled].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [intelligent battery extender enabled]; otherwise, <c>false</c>.
    /// </value>
    bool IntelligentBatteryExtenderEnabled { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is intelligent battery extender locked.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is intelligent battery extender locked; otherwise, <c>false</c>.
    /// </value>
    bool IsIntelligentBatteryExtenderLocked { get; }

    /// <summary>
    /// Gets the intelligent battery extender status.
    /// </summary>
    /// <value>
    /// The intelligent battery extender status.
    /// </value>
    IntelligentBatteryExtenderStatus IntelligentBatteryExtenderStatus { get; }

    /// <summary>
    /// Gets or sets the charging mode.
    /// </summary>
    /// <value>
    /// The charging mode.
    /// </value>
    BatteryChargeModeModel ChargingMode { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is charging mode locked.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is charging mode locked; otherwise, <c>false</c>.
    /// </value>
    bool IsChargingModeLocked { get; }

    /// <summary>
    /// Gets the battery information.
    /// </summary>
    /// <returns>Battery Information List</returns>
    IBatteryInfoModel[] GetAllBatteryInfo();

    /// <summary>
    /// Sets the battery custom charge mode.
    /// </summary>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <param name="maximum">The maximum.</param>
    /// <param name="minimum">The minimum.</param>
    /// <param name="deadBand">The dead band.</param>
    /// <returns></returns>
    bool SetBatteryCustomChargeMode(int start, int end, int maximum, int minimum, int deadBand);

    /// <summary>
    /// Restores any BIOS battery alerts that were overridden. Implementations log failures rather
    /// than throw.
    /// </summary>
    void RestoreBiosAlerts();
    /// <summary>
    /// True if any BIOS alert is disabled. Implementations report false when the check fails.
    /// </summary>
    bool AnyBiosAlertsDisabled();

    /// <summary>
    /// Re-reads the lock flags, the enabled states and the plugin statuses from the repository; the
    /// constructor already calls it once.
    /// </summary>
    void InitValues();
}
