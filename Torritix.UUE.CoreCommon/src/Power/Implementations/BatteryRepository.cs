/*
 * Adapts the framework's system power configuration into battery models. The configuration is
 * fetched from the repository at construction and can be replaced with ResetConfiguration, and
 * every method uses whichever instance is current. The read methods handle failure differently:
 * GetAllBatteryInfo logs and returns an empty array, while GetBatteryInfo throws
 * SettingsNotFoundException when no battery is reported.
 */
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.Power.Interfaces;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.Power.Implementations;

public class BatteryRepository : IBatteryRepository
{
    private readonly ILog _log;
    private Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration _systemPowerConfiguration;

    public BatteryRepository(IRepository repository, ILog log)
    {
        _log = log;
        _systemPowerConfiguration = repository.GetConfiguration<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration>();
    }

    public IBatteryInfoModel[] GetAllBatteryInfo()
    {
        try
        {
            // Each raw entry is wrapped in a BatteryInfoModel that shares the log. If the
            // configuration returns null, Select throws; that exception, like any thrown by the
            // call or by model construction, ends in the catch and gives an empty array.
            return _systemPowerConfiguration.GetAllBatteryInfo()
                .Select(b => new BatteryInfoModel(b, _log))
                .ToArray();
        }
        catch (Exception ex)
        {
            _log.Error(ex, "GetAllBatteryInfo failed.");
            return Array.Empty<IBatteryInfoModel>();
        }
    }

    public IBatteryInfoModel GetBatteryInfo()
    {
        // This call sits outside a try, so exceptions from the configuration propagate. A null
        // list and an empty list both reach the throw below, and when several batteries are
        // reported only the first is used.
        var batteryInfoList = _systemPowerConfiguration.GetAllBatteryInfo();
        var batteryInfo = batteryInfoList?.FirstOrDefault();

        if (batteryInfo == null)
        {
            _log.Error("Battery: GetBatteryInfo return a null value");
            throw new SettingsNotFoundException("Battery: GetBatteryInfo return a null value");
        }

        return new BatteryInfoModel(batteryInfo, _log);
    }

    public bool SetBatteryCustomChargeMode(int startChargingInPercentage, int endChargingInPercentage, int maximum, int minimum, int deadBand)
    {
        // The contract constructor receives minimum before maximum, the reverse of this method's
        // parameter order. For example, maximum 100 and minimum 20 are passed as (start, end, 20,
        // 100, deadBand).
        var error = _systemPowerConfiguration.SetBatteryCustomChargeMode(new Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.CustomChargeModeSettings(startChargingInPercentage, endChargingInPercentage, minimum, maximum, deadBand));

        if (error != ErrorEnum.Success)
        {
            _log.Warning($"Battery: {nameof(SetBatteryCustomChargeMode)} return an error: {error}");
        }

        // Returns true only for Success. Any other code has already been logged as a warning.
        return error == ErrorEnum.Success;
    }

    public void RestoreBiosAlerts()
    {
        // Passes an empty list rather than naming specific alerts, so what gets restored depends
        // on how the configuration treats an empty list.
        _systemPowerConfiguration.RestoreBIOSAlerts(new List<string>());
    }

    public bool AnyBiosAlertsDisabled()
    {
        // Any is called directly on the result, so a null result throws ArgumentNullException.
        return _systemPowerConfiguration.GetAllDisabledBIOSAlerts().Any();
    }

    public void ResetConfiguration(IRepository repository)
    {
        // Later calls use the new configuration. The field is reassigned without a lock.
        _systemPowerConfiguration = repository.GetConfiguration<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration>();
    }
}
