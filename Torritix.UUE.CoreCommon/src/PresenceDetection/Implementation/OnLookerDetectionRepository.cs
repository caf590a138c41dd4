/*
 * Wraps snooze control from the proximity sensor, a safe-screen support query from the privacy
 * interface, and the IProximitySensor.ODScreenEffect setting, read and written through the
 * repository. Both interfaces are fetched from the repository in the constructor. ReInitialize
 * resets the repository's configuration and fetches only the proximity sensor again, so the
 * privacy interface stays the one obtained at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.UUE.CoreCommon.Exceptions;
using Torritix.UUE.CoreCommon.PresenceDetection.Interfaces;
using Torritix.UUE.CoreCommon.Repositories;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Implementation;

public class OnLookerDetectionRepository : IOnLookerDetectionRepository
{
    private readonly IRepository _repository;
    private readonly ILog _log;
    private IProximitySensor _proximitySensor;
    private readonly IPrivacy _privacy;

    public OnLookerDetectionRepository(IRepository repository, ILog log)
    {
        _repository = repository;
        _log = log;
        _proximitySensor = _repository.GetConfiguration<IProximitySensor>();
        _privacy = _repository.GetConfiguration<IPrivacy>();
    }

    /// <summary>
    /// Sensor exceptions are not caught in the snooze members and reach the caller, unlike in
    /// IsSetSafeScreenSupported.
    /// </summary>
    public bool StartOdSnooze()
    {
        return _proximitySensor.StartODSnooze();
    }

    public void StopOdSnooze()
    {
        _proximitySensor.StopODSnooze();
    }

    public bool IsOdSnoozeEnabled => _proximitySensor.IsODSnoozeEnabled();

    /// <summary>
    /// Any exception from the privacy interface is logged and reported as unsupported (false).
    /// </summary>
    public bool IsSetSafeScreenSupported
    {
        get
        {
            try
            {
                return _privacy.IsSetSafeScreenSupported();
            }
            catch (Exception e)
            {
                _log.Error(e, $"OnLookerDetection: IsSetSafeScreenSupported raised on exception.");
                return false;
            }
        }
    }

    public string ScreenEffect
    {
        // Returns the enum member's name, or its number when the stored value has no defined name.
        get => _repository
            .GetSettingsValue<ODScreenEffect>($"IProximitySensor.ODScreenEffect")
            .ToString();

        set
        {
            var settingName = nameof (ScreenEffect);
            var settingsFullName = $"IProximitySensor.ODScreenEffect";

            _ = _repository
                .GetSettingsValue<ODScreenEffect>(settingsFullName)
                .ToString();

            // Enum.TryParse is case-sensitive here and also accepts numeric strings; a null or
            // unmatched value such as "abc" falls through to the throw below.
            if (Enum.TryParse(value, out ODScreenEffect odScreenEffect))
            {
                // A rejected write is only logged at Info level, and the setter still returns
                // normally.
                if (!_repository.SetSettingsValue($"IProximitySensor.ODScreenEffect", odScreenEffect))
                {
                    _log.Info($"OnLookerDetection: couldn't set ScreenEffect.");
                }

                return;
            }

            _log.Error($"OnLookerDetection: {settingName} value {value} cannot be parsed.");
            throw new SettingsNotFoundException($"OnLookerDetection: {settingName} value {value} cannot be parsed.");
        }
    }

    [ExcludeFromCodeCoverage]
    public void ReInitialize()
    {
        _repository.ResetConfiguration();
        _proximitySensor = _repository.GetConfiguration<IProximitySensor>();
    }
}
