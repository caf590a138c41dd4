/*
 * Reports fan failure from the system power configuration, which is fetched at construction and
 * can be replaced through ResetConfiguration.
 */
using Torritix.Client.Framework.Common;
using Torritix.UUE.CoreCommon.Repositories;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.UUE.CoreCommon.Power.Interfaces;

namespace Torritix.UUE.CoreCommon.Power.Implementations;

public class ThermalManagementRepository : IThermalManagementRepository
{
    private readonly ILog _log;
    private Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration _systemPowerConfiguration;

    public ThermalManagementRepository(IRepository repository, ILog log)
    {
        _log = log;
        _systemPowerConfiguration = repository.GetConfiguration<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration>();
    }

    public bool IsFanFailure()
    {
        var result = _systemPowerConfiguration.GetFanFailureMode();

        if (result != FanFailureModesEnum.Disabled)
        {
            _log.Info($"ThermalManagement: {nameof(IsFanFailure)} returned {result}");
        }

        // Every mode other than Disabled counts as a failure, not only one particular failure
        // mode. Such modes are logged at Info level first.
        return result != FanFailureModesEnum.Disabled;
    }

    public void ResetConfiguration(IRepository repository)
    {
        // Later calls read the fan mode from the new configuration. The field is reassigned
        // without a lock.
        _systemPowerConfiguration = repository.GetConfiguration<Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration.ISystemPowerConfiguration>();
    }
}
