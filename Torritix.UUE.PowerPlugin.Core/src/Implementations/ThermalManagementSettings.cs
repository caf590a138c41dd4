using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.PowerPlugin.Core.Interfaces;

namespace Torritix.UUE.PowerPlugin.Core.Implementations;

/// <summary>
/// This class  will responsible to settings of thermal management.
/// </summary>
/// <seealso cref="Torritix.UUE.PowerPlugin.Core.Interfaces.IThermalManagementSettings" />
public class ThermalManagementSettings : IThermalManagementSettings
{
    private readonly IThermalManagementRepository _thermalManagementRepository;
    private readonly IRepository _repository;
    /// <summary>
    /// The first successful read is cached and never refreshed, while a failed read leaves this
    /// null so the next access tries again.
    /// </summary>
    private HashSet<string> _supportedThermalMode;
    private readonly ILog _log;

    /// <summary>
    /// Initializes a new instance of the <see cref="ThermalManagementSettings"/> class.
    /// </summary>
    /// <param name="repository">The repository.</param>
    /// <param name="thermalManagementRepository">The thermal management repository.</param>
    /// <param name="log">The log.</param>
    public ThermalManagementSettings(IRepository repository, IThermalManagementRepository thermalManagementRepository, ILog log)
    {
        _repository = repository;
        _thermalManagementRepository = thermalManagementRepository;
        _log = log;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [synchronization thermal mode and power slider].
    /// </summary>
    /// <value>
    /// <c>true</c> if [synchronization thermal mode and power slider]; otherwise, <c>false</c>.
    /// </value>
    public bool SyncThermalModeAndPowerSlider
    {
        get
        {
            try
            {
                return _repository.GetSettingsValue<bool>("ISystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider");
            }
            catch (Exception e)
            {
                _log.Error(e, "ThermalManagementSettings: SyncThermalModeAndPowerSlider raised an exception.");
                return false;
            }
        }
        set
        {
            try
            {
                _log.Info($"SyncThermalModeAndPowerSlider setting");
                _repository.SetSettingsValue<bool>("ISystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider", value);
            }
            catch (Exception e)
            {
                _log.Error(e, "ThermalManagementSettings: SyncThermalModeAndPowerSlider raised an exception.");
                // The setter rethrows, whereas the getter falls back to false.
                throw;
            }
        }
    }

    /// <summary>
    /// Gets the supported thermal mode.
    /// </summary>
    /// <value>
    /// The supported thermal mode.
    /// </value>
    public HashSet<string> SupportedThermalMode
    {
        get
        {
            try
            {
                // Any failure while loading is rethrown after logging, so IsUSTTSupported can
                // throw as well.
                _supportedThermalMode = _supportedThermalMode ?? new HashSet<string>(_repository.GetSettingsAvailableValues("ISystemPowerConfiguration.ThermalMode"));
            }
            catch (Exception e)
            {
                _log.Error(e, "ThermalManagementSettings: SupportedThermalMode raised an exception.");
                throw;
            }
            return _supportedThermalMode;
        }
    }

    /// <summary>
    /// Determines whether [is ustt supported].
    /// </summary>
    /// <returns>
    ///   <c>true</c> if [is ustt supported]; otherwise, <c>false</c>.
    /// </returns>
    public bool IsUSTTSupported()
    {
        // An empty set of available thermal modes counts as not supported.
        return SupportedThermalMode != null && SupportedThermalMode.Count > 0;
    }

    /// <summary>
    /// Determines whether this instance is fan failure.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is fan failure; otherwise, <c>false</c>.
    /// </returns>
    public bool IsFanFailure()
    {
        return _thermalManagementRepository.IsFanFailure();
    }

    /// <summary>
    /// Gets or sets the thermal mode.
    /// </summary>
    /// <value>
    /// The thermal mode.
    /// </value>
    public string ThermalMode
    {
        get
        {
            try
            {
                var value = _repository.GetSettingsValue<object>("ISystemPowerConfiguration.ThermalMode");
                // A null stored value is returned as an empty string instead of null.
                return value != null ? $"{value}" : string.Empty;
            }
            catch (Exception e)
            {
                _log.Error(e, "ThermalManagementSettings: Getting ThermalMode value raised an exception.");
                throw;
            }
        }

        set
        {
            try
            {
                // The value is not checked against SupportedThermalMode before writing.
                _repository.SetSettingsValue<string>("ISystemPowerConfiguration.ThermalMode", value);
            }
            catch (Exception e)
            {
                _log.Error(e, "ThermalManagementSettings: Setting ThermalMode value raised exception.");
                throw;
            }
        }
    }
}
