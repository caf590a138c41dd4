namespace Torritix.UUE.PowerPlugin.Core.Interfaces;

/// <summary>
/// This interface will responsible to set the thermal management settings.
/// </summary>
public interface IThermalManagementSettings
{
    /// <summary>
    /// Gets or sets a value indicating whether [synchronization thermal mode and power slider].
    /// </summary>
    /// <value>
    /// <c>true</c> if [synchronization thermal mode and power slider]; otherwise, <c>false</c>.
    /// </value>
    bool SyncThermalModeAndPowerSlider { get; set; }

    /// <summary>
    /// Gets or sets the thermal mode.
    /// </summary>
    /// <value>
    /// The thermal mode.
    /// </value>
    string ThermalMode { get; set; }

    /// <summary>
    /// Gets the supported thermal mode.
    /// </summary>
    /// <value>
    /// The supported thermal mode.
    /// </value>
    HashSet<string> SupportedThermalMode { get; }

    /// <summary>
    /// Determines whether [is ustt supported].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if [is ustt supported]; otherwise, <c>false</c>.
    /// </returns>
    bool IsUSTTSupported();

    /// <summary>
    /// Determines whether this instance is fan failure.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is fan failure; otherwise, <c>false</c>.
    /// </returns>
    bool IsFanFailure();
}
