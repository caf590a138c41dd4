using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.UUE.CoreCommon;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.UUE.PowerPlugin.Core.Interfaces;
using Torritix.UUE.PowerPlugin.Core.Models;

namespace Torritix.UUE.PowerPlugin.Core.Implementations;

/// <summary>
/// This class will responsible for dynamic charge
/// settings and battery settings.
/// </summary>
public class BatterySettings : IBatterySettings
{
    /// <summary>
    /// Battery hardware queries go through this repository, while named settings values and their
    /// locks go through the general repository.
    /// </summary>
    private readonly IBatteryRepository _batteryRepository;
    private readonly IRepository _repository;
    /// <summary>
    /// Holds the last value read or written; both getters recompute it on every read, so it is
    /// never returned stale.
    /// </summary>
    private bool _isDynamicChargeEnabled;
    private bool _isIntelligentBatteryExtenderEnabled;
    private readonly ILog _log;

    /// <summary>
    /// Initializes a new instance of the <see cref="BatterySettings"/> class.
    /// </summary>
    /// <param name="repository">The repository.</param>
    /// <param name="batteryRepository">The battery repository.</param>
    /// <param name="log">Logger.</param>
    public BatterySettings(IRepository repository, IBatteryRepository batteryRepository, ILog log)
    {
        _repository = repository;
        _batteryRepository = batteryRepository;
        _log = log;
        // Runs every initializer before the object is used, so the lock flags and plugin statuses
        // are set before any getter or setter reads them.
        InitValues();
    }

    /// <summary>
    /// Gets or sets a value indicating whether [dynamic charge enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [dynamic charge enabled]; otherwise, <c>false</c>.
    /// </value>
    public bool DynamicChargeEnabled
    {
        get
        {
            // Reports enabled only while the plugin status is Normal and the setting is unlocked.
            // A locked setting therefore reads false even when the stored value is true.
            _isDynamicChargeEnabled = DynamicChargePluginStatus == DynamicChargeStatus.Normal && !IsDynamicChargeLocked &&
                                      _repository.GetSettingsValue<bool>("IDynamicCharge.State");
            return _isDynamicChargeEnabled;
        }
        set
        {
            try
            {
                // A setter call is silently ignored while the setting is locked or the plugin is
                // in any non-Normal state, so callers get no signal that nothing changed.
                if (DynamicChargePluginStatus != DynamicChargeStatus.Normal || IsDynamicChargeLocked)
                {
                    return;
                }

                // The cached field is updated only when the repository reports a successful write.
                if (_repository.SetSettingsValue<bool>("IDynamicCharge.State", value))
                {
                    _isDynamicChargeEnabled = value;
                }
            }
            catch (Exception e)
            {
                // Failures here are logged and swallowed, unlike the battery extender setter,
                // which rethrows after logging.
                _log.Error(e, "BatterySettings: DynamicChargeEnabled raised an exception.");
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is dynamic charge locked.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is dynamic charge locked; otherwise, <c>false</c>.
    /// </value>
    public bool IsDynamicChargeLocked { get; private set; }

    /// <summary>
    /// Gets or sets the dynamic charge plugin status.
    /// </summary>
    /// <value>
    /// The dynamic charge plugin status.
    /// </value>
    public DynamicChargeStatus DynamicChargePluginStatus { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [intelligent battery extender enabled].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [intelligent battery extender enabled]; otherwise, <c>false</c>.
    /// </value>
    public bool IntelligentBatteryExtenderEnabled
    {
        get
        {
            // Same gating as dynamic charge: a non-Normal status or a lock makes the getter read
            // false.
            _isIntelligentBatteryExtenderEnabled = IntelligentBatteryExtenderStatus == IntelligentBatteryExtenderStatus.Normal && !IsIntelligentBatteryExtenderLocked &&
                                                   _repository.GetSettingsValue<bool>("IBatteryExtender.State");
            return _isIntelligentBatteryExtenderEnabled;
        }

        set
        {
            try
            {
                if (IntelligentBatteryExtenderStatus != IntelligentBatteryExtenderStatus.Normal || IsIntelligentBatteryExtenderLocked)
                {
                    return;
                }

                if (_repository.SetSettingsValue<bool>("IBatteryExtender.State", value))
                {
                    _isIntelligentBatteryExtenderEnabled = value;
                }
            }
            catch (Exception e)
            {
                _log.Error(e, "BatterySettings: IntelligentBatteryExtenderEnabled raised an exception.");
                // Rethrows after logging, so callers of this setter must handle repository
                // failures themselves.
                throw;
            }
        }
    }

    public bool IsIntelligentBatteryExtenderLocked { get; set; }
    public IntelligentBatteryExtenderStatus IntelligentBatteryExtenderStatus { get; set; }

    /// <summary>
    /// Gets or sets the charging mode.
    /// </summary>
    /// <value>
    /// The charging mode.
    /// </value>
    public BatteryChargeModeModel ChargingMode
    {
        get
        {
            try
            {
                // The stored value is read as an object and parsed by its string form as the
                // contract's charge mode, then converted to the model's. A value that does not
                // parse, or any exception, yields (BatteryChargeModeModel)255 rather than a
                // defined member.
                return Enum.TryParse(_repository.GetSettingsValue<object>("ISystemPowerConfiguration.ChargingMode").ToString(), out BatteryChargeMode chargingMode) ? BatteryInfoModel.ToModel(chargingMode) : (BatteryChargeModeModel)255;
            }
            catch (Exception e)
            {
                _log.Error(e, "BatterySettings: ChargingMode raised an exception.");
                return (BatteryChargeModeModel)255;
            }
        }

        set
        {
            // Written as the contract's name string, which the plugin parses. This setter does not
            // check IsChargingModeLocked.
            _repository.SetSettingsValue<string>("ISystemPowerConfiguration.ChargingMode", BatteryInfoModel.ToContract(value).ToString());
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is charging mode locked.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is charging mode locked; otherwise, <c>false</c>.
    /// </value>
    public bool IsChargingModeLocked { get; private set; }

    /// <summary>
    /// Gets the battery information.
    /// </summary>
    /// <returns>Battery Information List</returns>
    public IBatteryInfoModel[] GetAllBatteryInfo()
    {
        try
        {
            return _batteryRepository.GetAllBatteryInfo();
        }
        catch (Exception exception)
        {
            _log.Error(exception, "BatterySettings: GetBatteryInfo raised an exception.");
            // Returns null on failure, so callers must handle a null array as well as an empty
            // one.
            return null;
        }
    }

    /// <summary>
    /// Sets the battery custom charge mode.
    /// </summary>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <param name="maximum">The maximum.</param>
    /// <param name="minimum">The minimum.</param>
    /// <param name="deadBand">The dead band.</param>
    /// <returns></returns>
    public bool SetBatteryCustomChargeMode(int start, int end, int maximum, int minimum, int deadBand)
    {
        // This call has no exception handling, unlike the other repository calls in this class.
        return _batteryRepository.SetBatteryCustomChargeMode(start, end, maximum, minimum, deadBand);
    }

    #region BIOS Battery Alert Overrides

    /// <summary>
    /// Restores the Bios alerts if any were previously overridden
    /// </summary>
    public void RestoreBiosAlerts()
    {
        try
        {
            _batteryRepository.RestoreBiosAlerts();
        }
        catch (Exception exception)
        {
            _log.Error(exception);
        }
    }

    /// <summary>
    /// Checks whether any bios alerts have been overridden in this installation
    /// </summary>
    /// <returns><c>true</c> if any bios alerts are disabled; otherwise, <c>false</c>.</returns>
    public bool AnyBiosAlertsDisabled()
    {
        try
        {
            return _batteryRepository.AnyBiosAlertsDisabled();
        }
        catch (Exception exception)
        {
            _log.Error(exception);
            // Reports false when the check fails, so an error reads as "no alerts disabled".
            return false;
        }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Inits the values.
    /// </summary>
    public void InitValues()
    {
        // Each initializer catches its own exceptions, so a failure in one leaves the others to
        // run.
        InitializeDynamicChargeDefaultValues();
        InitializeChargingModeDefaultValues();
        InitializeIntelligentBatteryExtenderDefaultValues();
    }

    private void InitializeChargingModeDefaultValues()
    {
        try
        {
            // A null lock result counts as locked, so an unknown state blocks changes.
            IsChargingModeLocked =
                _repository.IsSettingsLocked("ISystemPowerConfiguration.ChargingMode").GetValueOrDefault(true);
        }
        catch (Exception e)
        {
            IsChargingModeLocked = true;
            _log.Error(e, "BatterySettings: InitializeChargingModeDefaultValues raised an exception.");
        }
    }

    private void InitializeDynamicChargeDefaultValues()
    {
        try
        {
            _isDynamicChargeEnabled = _repository.GetSettingsValue<bool>("IDynamicCharge.State");
            IsDynamicChargeLocked = _repository.IsSettingsLocked("IDynamicCharge.State").GetValueOrDefault(true);
            DynamicChargePluginStatus = DynamicChargeStatus.Normal;
        }
        catch (DependencyFailureException soft)
        {
            var pluginState = soft.DependencyFailurePluginState;
            _isDynamicChargeEnabled = false;
            IsDynamicChargeLocked = true;
            switch (pluginState.DependencyFailCode)
            {
                case DependencyFailCodeModel.SoftDependencyFailureLclBattery:
                    _log.Info("IsAvailable DynamicCharge.State is SoftDependencyFailure for Lcl Battery");
                    DynamicChargePluginStatus = DynamicChargeStatus.LclBattery;
                    break;

                case DependencyFailCodeModel.CustomChargeModeSet:
                    _log.Info("IsAvailable DynamicCharge.State is SoftDependencyFailure for Custom Charge Mode being set.");
                    DynamicChargePluginStatus = DynamicChargeStatus.CustomChargeMode;
                    break;

                case DependencyFailCodeModel.AdvancedChargeModeSet:
                    _log.Info("IsAvailable DynamicCharge.State is SoftDependencyFailure for Advanced Charge Mode being set.");
                    DynamicChargePluginStatus = DynamicChargeStatus.AdvancedChargeMode;
                    break;

                // Any fail code not listed above falls back to the generic DependencyFailure
                // status.
                default:
                    DynamicChargePluginStatus = DynamicChargeStatus.DependencyFailure;
                    _log.Info($"IsAvailable DynamicCharge.State is '{pluginState.PluginState}'");
                    break;
            }
        }
        catch (Exception e)
        {
            _isDynamicChargeEnabled = false;
            IsDynamicChargeLocked = true;
            DynamicChargePluginStatus = DynamicChargeStatus.DependencyFailure;
            _log.Error(e, "BatterySettings: InitializeDynamicChargeDefaultValues raised an exception.");
        }
    }

    private void InitializeIntelligentBatteryExtenderDefaultValues()
    {
        try
        {
            _isIntelligentBatteryExtenderEnabled = _repository.GetSettingsValue<bool>("IBatteryExtender.State");
            IsIntelligentBatteryExtenderLocked = _repository.IsSettingsLocked("IBatteryExtender.State").GetValueOrDefault(true);
            IntelligentBatteryExtenderStatus = IntelligentBatteryExtenderStatus.Normal;
        }
        catch (Exception e)
        {
            _isIntelligentBatteryExtenderEnabled = false;
            IsIntelligentBatteryExtenderLocked = true;
            IntelligentBatteryExtenderStatus = IntelligentBatteryExtenderStatus.SoftDependencyFailure;
            _log.Error(e, "BatterySettings: InitializeIntelligentBatteryExtenderDefaultValues raised an exception.");
        }
    }

    #endregion
}
