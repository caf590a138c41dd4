using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;

namespace Torritix.UUE.PowerPlugin.Core.Implementations;

/// <summary>
/// This class will responsible to set the Peak shift settings.
/// </summary>
/// <seealso cref="Torritix.UUE.PowerPlugin.Core.Interfaces.IPeakShiftSettings" />
public class PeakShiftSettings : IPeakShiftSettings
{
    private readonly IPeakShiftRepository _peakShiftRepository;
    private readonly IRepository _repository;
    /// <summary>
    /// Null until first checked; after that the answer is cached for the lifetime of this instance.
    /// </summary>
    private bool? _isPeakShiftSupported;
    private readonly ILog _log;

    /// <summary>
    /// Initializes a new instance of the <see cref="PeakShiftSettings"/> class.
    /// </summary>
    /// <param name="repository">The repository.</param>
    /// <param name="peakShiftRepository">The peak shift repository.</param>
    /// <param name="log">The log.</param>
    public PeakShiftSettings(IRepository repository, IPeakShiftRepository peakShiftRepository, ILog log)
    {
        _repository = repository;
        _peakShiftRepository = peakShiftRepository;
        _log = log;
    }
    /// <summary>
    /// Gets a value indicating whether this instance is peak shift supported.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is peak shift supported; otherwise, <c>false</c>.
    /// </value>
    public bool IsPeakShiftSupported
    {
        get
        {
            if (!_isPeakShiftSupported.HasValue)
            {
                try
                {
                    // Support is probed by reading the state. Any exception means the setting is
                    // unsupported, and that result is never retried.
                    _repository.GetSettingsValue<bool>("ISystemPowerConfiguration.PeakShiftState");
                    _isPeakShiftSupported = true;
                }
                catch (Exception)
                {
                    _log.Warning("PeakShiftSettings: ISystemPowerConfiguration.PeakShiftState is not supported");
                    _isPeakShiftSupported = false;
                }
            }
            return _isPeakShiftSupported.Value;
        }
    }

    /// <summary>
    /// Gets or sets the peak shift battery threshold.
    /// </summary>
    /// <value>
    /// The peak shift battery threshold.
    /// </value>
    public int PeakShiftBatteryThreshold
    {
        get
        {
            if (!IsPeakShiftSupported)
            {
                // Returns 0 when peak shift is unsupported, so 0 cannot be told apart from a
                // stored threshold of 0.
                return 0;
            }
            return _repository.GetSettingsValue<int>("ISystemPowerConfiguration.PeakShiftBatteryThreshold");
        }

        set
        {
            if (IsPeakShiftSupported)
            {
                // Writes are silently skipped when peak shift is unsupported.
                _repository.SetSettingsValue<int>("ISystemPowerConfiguration.PeakShiftBatteryThreshold", value);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [peak shift enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [peak shift enabled]; otherwise, <c>false</c>.
    /// </value>
    public bool PeakShiftEnabled
    {
        get
        {
            return IsPeakShiftSupported && _repository.GetSettingsValue<bool>("ISystemPowerConfiguration.PeakShiftState");
        }

        set
        {
            if (IsPeakShiftSupported)
            {
                try
                {
                    _repository.SetSettingsValue<bool>("ISystemPowerConfiguration.PeakShiftState", value);
                }
                catch (Exception e)
                {
                    _log.Error(e, "peakShiftSettings: Setting PeakShiftEnabled raised an exception.");
                }
            }
        }
    }

    /// <summary>
    /// Gets the peak shift.
    /// </summary>
    /// <returns>Peakshift details.</returns>
    public PeakShiftModel GetPeakShift()
    {
        return _peakShiftRepository.GetPeakShift();
    }

    /// <summary>
    /// Sets the peak shift.
    /// </summary>
    /// <param name="peakshift">The peakshift.</param>
    /// <returns>Fail Response Details</returns>
    public Error SetPeakShift(PeakShiftModel peakshift)
    {
        return _peakShiftRepository.SetPeakShift(peakshift);
    }

    /// <summary>
    /// Gets the time from int.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <returns>
    /// Peak Shift Time
    /// </returns>
    private string GetTimeFromInt(double time)
    {
        // Treats the value as fractional hours; 13.5 becomes "13:30". Whole days are dropped by
        // the hh format, so 25 becomes "01:00".
        var ts = System.TimeSpan.FromHours(time);
        return ts.ToString(@"hh\:mm");
    }
}
