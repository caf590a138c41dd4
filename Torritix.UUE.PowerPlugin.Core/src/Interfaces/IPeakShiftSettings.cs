using Torritix.UUE.CoreCommon.Power.Models;

namespace Torritix.UUE.PowerPlugin.Core.Interfaces;

/// <summary>
/// This interface will responsible to set the peak shift settings.
/// </summary>
public interface IPeakShiftSettings
{
    /// <summary>
    /// Gets a value indicating whether this instance is peak shift supported.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is peak shift supported; otherwise, <c>false</c>.
    /// </value>
    bool IsPeakShiftSupported { get; }

    /// <summary>
    /// Gets or sets the peak shift battery threshold.
    /// </summary>
    /// <value>
    /// The peak shift battery threshold.
    /// </value>
    int PeakShiftBatteryThreshold { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [peak shift enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [peak shift enabled]; otherwise, <c>false</c>.
    /// </value>
    bool PeakShiftEnabled { get; set; }

    /// <summary>
    /// Gets the peak shift.
    /// </summary>
    /// <returns>Peakshift details.</returns>
    PeakShiftModel GetPeakShift();

    /// <summary>
    /// Sets the peak shift.
    /// </summary>
    /// <param name="peakshift">The peakshift.</param>
    /// <returns></returns>
    Error SetPeakShift(PeakShiftModel peakshift);
}
