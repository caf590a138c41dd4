/*
 * Keeps one real-time alert subscription per eligible datatype for each client app, and records
 * each datatype's observer in a map keyed by the resolved Type. Setup first reads the real-time
 * alert action list. It then removes every existing subscription, and for each app and datatype it
 * subscribes under the semaphore with a reused or new observer. The observer is recorded only
 * after its subscribe call returns. Stopping unsubscribes every recorded Type for each app with
 * ItemId.All and then empties the map, so setup can run again from a clean state.
 */
using System.Collections.Concurrent;
using Torritix.RENLABEX.Orchestration.Interfaces;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using LogLevel = Torritix.TechHub.Sdk.Common.Utilities.Logging.LogLevel;
using static Torritix.TechHub.Sdk.Common.Utilities.Logging.DtpLog;

namespace Torritix.RENLABEX.Orchestration;

public partial class Executor
{
    private readonly object _collectionExecutorSync = new();
    /// <summary>
    /// Holds one observer per resolved Type, shared by every item and app of that Type.
    /// Unsubscribing turns each key back into a DatatypeId, so every entry must come from a
    /// subscription that worked.
    /// </summary>
    private readonly Dictionary<Type, IObserver<IAlertDatatypeItem>> _realtimeObservers = new();
    /// <summary>
    /// A single-permit semaphore rather than a lock, because the guarded code awaits subscribe and
    /// unsubscribe calls while holding it.
    /// </summary>
    private readonly SemaphoreSlim _realtimeObserversSync = new(1, 1);

    /// <summary>
    ///     Setups all the real time streaming subscriptions for the eligible datatypes
    /// </summary>
    public async Task SetupRealtimeAlertTransmissionsAsync()
    {
        var ct = _tokenSource.Token;
        var clientAppIds = GetClientAppIds();

        var actionList = await GetActionDataTypesAsync(ActionType.RealtimeAlert, ActionTime.Realtime, ct)
            .ConfigureAwait(false);
        // When the action list can't be read, the method returns before unsubscribing, so the
        // current subscriptions and map stay in place.
        if (!actionList.Success)
        {
            return;
        }

        // This call takes the same semaphore, so it must finish before the loop acquires it;
        // calling it inside the loop would deadlock.
        await UnsubscribedRealTimeAlertAsync().ConfigureAwait(false);

        foreach (var appId in clientAppIds)
        {
            foreach (var item in actionList.DataTypes)
            {
                System.Type type;
                try
                {
                    // A datatype that can't be mapped to a Type is logged and skipped; the other
                    // datatypes still subscribe.
                    type = DatatypeIdMapper.DatatypeToType(item.DatatypeId);
                }
                catch (Exception ex)
                {
                    _log?.Error(ex, $"{nameof(SetupRealtimeAlertTransmissionsAsync)}: can not find DatatypeId [{item.DatatypeId}]");
                    continue;
                }

                // The using declaration holds the semaphore until the end of this inner-loop
                // iteration, which covers both subscribe attempts and the map write.
                using var _ = await _realtimeObserversSync.DisposableWaitAsync(ct);
                // Reusing the stored observer means several items of the same Type, or several
                // apps, all feed one observer.
                var observer = _realtimeObservers.ContainsKey(type) 
                    ? _realtimeObservers[type] 
                    : new RealtimeAlertObserver(type, UploadDataToAstraAsync, _log, ct);

                try
                {
                    await SubscribeForDefaultAlertsAsync(appId, item.DatatypeId, item.ItemId, observer, ct)
                        .ConfigureAwait(false);
                }
                catch (ExecutorAlreadySubscribeAlertException ex)
                {
                    _log
                        ?.Error($"Re-subscribe {item.DatatypeId} alert due to subscription failure: {ex.Message}");
                    // Unsubscribes and subscribes once more. An exception from this retry is not
                    // caught by the catch below and leaves the method.
                    await UnsubscribeFromAlertsAsync(appId, item.DatatypeId, item.ItemId, ct)
                        .ConfigureAwait(false);
                    await SubscribeForDefaultAlertsAsync(appId, item.DatatypeId, item.ItemId, observer, ct)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _log
                        ?.Error(ex, "SetupRealtimeAlertTransmissionsAsync: " + ex.Message);
                    // Any other failure skips the map write, so this Type is recorded only if a
                    // later subscribe for it works.
                    continue;
                }

                _realtimeObservers[type] = observer;
            }
        }

        // Runs after every pass, but the flag inside lets it register the status callback only
        // once per instance.
        EnableTransmissionStatusLog();
    }

    private void EnableTransmissionStatusLog()
    {
        // The flag stops duplicate callbacks when setup is called several times.
        if (_isEnabledTransmissionStatusLog)
        {
            return;
        }

        _isEnabledTransmissionStatusLog = true;

        RegisterTransmissionStateChanged((id, transmitter, state) =>
        {
            _log?.Info($"Real-time executor received notification for {id} from {transmitter}: {state}");
        });
    }

    private async Task UnsubscribedRealTimeAlertAsync()
    {
        // With nothing recorded, there is nothing to unsubscribe, so the action list isn't read.
        if (!_realtimeObservers.Any())
        {
            return;
        }

        var ct = _tokenSource.Token;

        var actionList = await GetActionDataTypesAsync(ActionType.RealtimeAlert, ActionTime.Realtime, ct)
            .ConfigureAwait(false);
        // On failure the method returns with the map untouched; the next setup then unsubscribes
        // those Types again.
        if (!actionList.Success)
        {
            return;
        }

        var clientAppIds = GetClientAppIds();
        foreach (var appId in clientAppIds)
        {
            using var _ = await _realtimeObserversSync.DisposableWaitAsync(ct);

            foreach (var observers in _realtimeObservers)
            {
                try
                {
                    // ItemId.All removes every item of the datatype at once. A failure is logged
                    // and the loop goes on to the next Type.
                    await UnsubscribeFromAlertsAsync(appId, DatatypeIdMapper.GetDatatypeId(observers.Key), ItemId.All, ct)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _log?.Error("UnsubscribedRealTimeAlertAsync: " + ex.Message);
                }
            }
        }

        // The map is cleared only after all apps are processed, under a separate acquisition of
        // the semaphore.
        using (await _realtimeObserversSync.DisposableWaitAsync(ct))
        {
            _realtimeObservers.Clear();
        }
    }

    /// <summary>
    ///     Stops the real time streaming subscriptions
    /// </summary>
    public async Task StopRealtimeAlertTransmissionsAsync()
    {
        await UnsubscribedRealTimeAlertAsync().ConfigureAwait(false);
    }
}
