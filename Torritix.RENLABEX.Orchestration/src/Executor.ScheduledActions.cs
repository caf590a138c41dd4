/*
 * Runs the scheduled work of the plugin: startup, midday collection and a midnight chain of
 * analysis, computed alerts and upload. Every entry point first makes sure the orchestrator's
 * single client app id is registered with collection, analytics and transmission. It then reads
 * its action list and runs the matching executor call for each app id. The midnight upload covers
 * a window from the persisted last execution time, held at most one day back, up to the current
 * time. Both transmit steps report failure through the shared _midnightTransmissionFailed flag,
 * and the window's end is saved only when neither set it, so a failed window is resent on the next
 * run.
 */
using Torritix.Client.Framework.Agent;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;
using Torritix.RENLABEX.Orchestration.Interfaces;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Transmission;
using Torritix.Client.Framework.Interfaces;
using LogLevel = Torritix.TechHub.Sdk.Common.Utilities.Logging.LogLevel;
using static Torritix.TechHub.Sdk.Common.Utilities.Logging.DtpLog;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
/// Define each specific function executor for the scheduled actions
/// </summary>
public partial class Executor
{
    /// <summary>
    /// This is the only id GetClientAppIds returns, and the id that registration and every upload
    /// use.
    /// </summary>
    private readonly ClientAppId _defaultOrchestratorClientAppId = ApplicationContracts.ApplicationGuid("RENLABEXOrchestrator");
    /// <summary>
    /// Its token is passed to every scheduled and real-time call, so cancelling it reaches all of
    /// them.
    /// </summary>
    private readonly CancellationTokenSource _tokenSource = new();

    private readonly string _productName = "RENLABEX Orchestrator";
    /// <summary>
    /// Read from the file version of the executing assembly and sent with each upload as client
    /// information.
    /// </summary>
    private readonly string _productVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion!;
    /// <summary>
    /// Serializes reads and writes of the last-execution-time key in the persistent store.
    /// </summary>
    private readonly object _dataPersistentStoreLock = new();
    /// <summary>
    /// Cleared at the start of each midnight transmission and set by either transmit step on
    /// failure; it decides whether the window end is saved.
    /// </summary>
    private bool _midnightTransmissionFailed;

    /// <summary>
    ///     Executes the custom actions when the Scheduler requests the plugin to start
    /// </summary>
    public async Task OnStartExecutorAsync(SchedulerInvocationDetails schedulerInvocationDetails)
    {
        try
        {
            var ct = _tokenSource.Token;
            var clientAppIds = GetClientAppIds();

            // A registration failure is logged inside this call and doesn't stop the steps that
            // follow.
            await SubAgentsRegisterAsync(clientAppIds, ct).ConfigureAwait(false);

            // Setup the data transmission subscriptions
            _log?.Trace($"{nameof(OnStartExecutorAsync)}: Calling {nameof(SetupRealtimeAlertTransmissionsAsync)}");
            // Real-time subscriptions are set up before the startup collection runs.
            await SetupRealtimeAlertTransmissionsAsync().ConfigureAwait(false);

            _log?.Trace(
                $"{nameof(OnStartExecutorAsync)}: Calling {nameof(RunCollectionAsync)} for {nameof(ActionTime.OnStartup)} action time");
            // Only the TimeOfDay of this time is used, as the maximum age of collected data. For
            // example, an intended time of 08:30 UTC gives a maximum age of 8 h 30 min.
            await RunCollectionAsync(clientAppIds, ActionTime.OnStartup, schedulerInvocationDetails.IntendedExecutionTimeUTC, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _log?.Error(ex, $"{nameof(OnStartExecutorAsync)}: failed with exception " + ex.Message);
        }
    }

    /// <summary>
    ///     Executes the custom actions when the Scheduler requests the 12 noon collector to start
    /// </summary>
    public async Task MiddayCollectionExecutorAsync(SchedulerInvocationDetails schedulerInvocationDetails)
    {
        #region [Guard clauses]

        // The lateness check applies only to Initialization runs; other execution types always
        // collect.
        if (schedulerInvocationDetails.ExecutionType == ExecutionType.Initialization)
        {
            var now = DateTime.Now;
            // Lateness is measured in local time. For example, an intended time of 12:00 checked
            // at 23:30 is 11.5 h late and still runs, while 00:30 the next day is 12.5 h late and
            // is skipped.
            var late = now - schedulerInvocationDetails.IntendedExecutionTimeUTC.ToLocalTime();
            if (late.TotalHours >= 12.0)
            {
                _log?.Warning($"{nameof(MiddayCollectionExecutorAsync)}" +
                              $" Ignoring a missed Midday Collection as the intended time \"{schedulerInvocationDetails.IntendedExecutionTimeUTC.ToLocalTime()}\" is yesterday or older. ");
                return;
            }
        }

        #endregion [Guard clauses]
        try
        {
            var ct = _tokenSource.Token;
            var clientAppIds = GetClientAppIds();

            await SubAgentsRegisterAsync(clientAppIds, ct).ConfigureAwait(false);

            _log?.Trace(
                $"{nameof(MiddayCollectionExecutorAsync)}: Calling {nameof(RunCollectionAsync)} for {ActionTime.Midday} action time");
            // Twelve hours are added before the TimeOfDay is taken as the maximum age. For
            // example, an intended time of 11:00 UTC becomes 23:00, which gives a 23-hour maximum
            // age.
            await RunCollectionAsync(clientAppIds, ActionTime.Midday, schedulerInvocationDetails.IntendedExecutionTimeUTC.AddHours(12.0), ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _log?.Error(ex, $"{nameof(MiddayCollectionExecutorAsync)}: failed with exception " +
                            ex.Message);
        }
    }

    /// <summary>
    ///     Executes the custom actions when the Scheduler requests the plugin to start running at midnight time.
    ///     Once all analyses are performed and saved to persistent store, transmission needs to be executed to send all
    ///     collections and derived analyses from yesterday until today to back to the backend server.
    /// </summary>
    /// <param name="schedulerInvocationDetails">
    ///     Scheduler's invocation details
    /// </param>
    public async Task MidnightReportExecutorAsync(SchedulerInvocationDetails schedulerInvocationDetails)
    {
        try
        {
            var ct = _tokenSource.Token;
            var clientAppIds = GetClientAppIds();
            await SubAgentsRegisterAsync(clientAppIds, ct).ConfigureAwait(false);

            _log?.Trace($"{nameof(MidnightReportExecutorAsync)}: Calling {nameof(MidnightAnalysesExecutorAsync)}");
            // The two steps are awaited in turn, and each skips itself when its action list can't
            // be read. Transmission starts only after both return.
            await MidnightAnalysesExecutorAsync(schedulerInvocationDetails, ct).ConfigureAwait(false);
            _log?.Trace($"{nameof(MidnightReportExecutorAsync)}: Calling {nameof(MidnightComputedAlertsExecutorAsync)}");
            await MidnightComputedAlertsExecutorAsync(schedulerInvocationDetails, ct).ConfigureAwait(false);

            // The flags provider is looked up on every run; if it isn't found, transmission is
            // treated as disabled.
            var flagsProvider = await AgentInstance.Current.PluginManager
                .FindPluginByTypeAsync<ISupportAssistTransmissionFlagsProvider>();

            var isTransmissionEnabled = flagsProvider is not null &&
                                        await flagsProvider.IsMidnightTransmissionEnabledAsync(ct).ConfigureAwait(false);

            if (isTransmissionEnabled)
            {
                _log?.Trace($"{nameof(MidnightReportExecutorAsync)}: Calling {nameof(MidnightTransmissionExecutorAsync)}");

                // Initialization runs upload at once. Other runs go through
                // DelayedTask.RunWithRandomDelay with 1- and 15-minute bounds, and this method
                // waits for it to finish.
                if (schedulerInvocationDetails.ExecutionType == ExecutionType.Initialization)
                {
                    await MidnightTransmissionExecutorAsync(schedulerInvocationDetails, ct)
                        .ConfigureAwait(false);
                }
                else
                {
                    await DelayedTask.RunWithRandomDelay($"{nameof(MidnightTransmissionExecutorAsync)}", async ()
                            =>
                        {
                            await MidnightTransmissionExecutorAsync(schedulerInvocationDetails, ct)
                                .ConfigureAwait(false);
                        }, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(15), _log, ct)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                _log?.Info($"{nameof(MidnightReportExecutorAsync)}: Midnight Transmission is disabled");
            }
            
        }
        catch (Exception ex)
        {
            // Any exception from the whole chain is logged here, so the scheduler never sees a
            // failure.
            _log?.Error(ex, $"{nameof(MidnightReportExecutorAsync)}: failed with exception " + ex.Message);
        }
    }

    private HashSet<ClientAppId> GetClientAppIds()
    {
        // Always a one-element set, but callers loop over it, so extra ids would be handled
        // without other changes.
        return new HashSet<ClientAppId> { _defaultOrchestratorClientAppId };
    }

    /// <summary>
    /// Each registration has its own try block, so one subsystem failing, including an executor
    /// that isn't injected yet, doesn't block the others. Transmission registers only the default
    /// id, whatever set is passed in.
    /// </summary>
    private async Task SubAgentsRegisterAsync(HashSet<ClientAppId> clientAppIds, CancellationToken ct)
    {
        foreach (var appId in clientAppIds)
        {
            try
            {
                if (!IsClientAppIdRegisteredWithCollection(appId))
                {
                    await CollectionRegisterAsync(appId, ct).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"{nameof(SubAgentsRegisterAsync)}: " + ex.Message);
            }

            try
            {
                if (!IsClientAppIdRegisteredWithAnalytics(appId))
                {
                    await AnalyticsRegisterAsync(appId, ct).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"{nameof(SubAgentsRegisterAsync)}: " + ex.Message);
            }
        }

        try
        {
            if (!IsClientAppIdRegisteredWithTransmission(_defaultOrchestratorClientAppId))
            {
                await TransmissionRegisterAsync(_defaultOrchestratorClientAppId, ct).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _log?.Error($"{nameof(SubAgentsRegisterAsync)}: " + ex.Message);
        }
    }

    private async Task<ActionRetrievalResult> GetActionDataTypesAsync(ActionType action, ActionTime time,
        CancellationToken ct)
    {
        try
        {
            // The retriever returns the action elements together with an optional priority.
            var (actionList, priority) = await _actionListRetriever.RetrieveAsync(action, time, ct)
                .ConfigureAwait(false);
            _log?.Trace($"{nameof(GetActionDataTypesAsync)}({action},{time}): " +
                        $"Retrieved {actionList.Count()} datatypes" +
                        (priority != null ? $", priority is [{priority}]." : "."));
            return new ActionRetrievalResult(true, actionList, priority);
        }
        catch (Exception ex)
        {
            _log?.Error("GetActionDataTypesAsync: " + ex.Message);
        }

        // On failure, callers get Success false with an empty list. Every caller checks Success
        // and returns early.
        return new ActionRetrievalResult(false, Enumerable.Empty<ActionElement>(), null);
    }

    /// <summary>
    /// Carries the outcome of GetActionDataTypesAsync, so callers can tell a failed read from an
    /// empty action list.
    /// </summary>
    record ActionRetrievalResult(
        bool Success,
        IEnumerable<ActionElement> DataTypes,
        ActionPriority? Priority);

    private async Task RunCollectionAsync(
        HashSet<ClientAppId> clientAppIds,
        ActionTime actionTime,
        DateTime endTime,
        CancellationToken ct)
    {
        var actionList = await GetActionDataTypesAsync(ActionType.ScheduledCollection, actionTime, ct).ConfigureAwait(false);
        if (!actionList.Success)
        {
            return;
        }

        foreach (var appId in clientAppIds)
        {
            try
            {
                // Each app is collected separately; a failure is logged and the next app still
                // runs.
                await CollectDatatypeAsync(appId,
                    actionList.DataTypes.Select(x => (x.DatatypeId, x.ItemId)),
                    endTime.TimeOfDay,
                    ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.Error($"{nameof(RunCollectionAsync)} for {actionTime} action time: {ex.Message}");
            }
        }
    }

    private async Task MidnightAnalysesExecutorAsync(
    SchedulerInvocationDetails schedulerInvocationDetails, CancellationToken ct)
    {
        var actionList = await GetActionDataTypesAsync(
            ActionType.MidnightAnalysis, ActionTime.Midnight, ct).ConfigureAwait(false);

        if (!actionList.Success)
        {
            return;
        }

        // One day is taken off the intended time, and the date of that moment is analysed, so a
        // midnight run covers the day before it.
        var startTime = schedulerInvocationDetails.IntendedExecutionTimeUTC.AddDays(-1);
        var clientAppIds = GetClientAppIds();
        foreach (var client in clientAppIds)
        {
            try
            {
                await RunDailyAnalysisAsync(client,
                    actionList.DataTypes.Select(x => (x.DatatypeId, x.ItemId)),
                    ((DateTimeOffset)startTime).ToDateOnly(),
                    ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.Error("MidnightAnalysesExecutorAsync: " + ex.Message);
            }
        }
    }

    private async Task MidnightComputedAlertsExecutorAsync(
    SchedulerInvocationDetails schedulerInvocationDetails, CancellationToken ct)
    {
        var actionList = await GetActionDataTypesAsync(
            ActionType.MidnightComputedAlert, ActionTime.Midnight, ct).ConfigureAwait(false);

        if (!actionList.Success)
        {
            return;
        }

        // Uses the same previous-day date as the analyses step.
        var startTime = schedulerInvocationDetails.IntendedExecutionTimeUTC.AddDays(-1);

        var clientAppIds = GetClientAppIds();
        foreach (var client in clientAppIds)
        {
            try
            {
                await RunDefaultDailyAlertAsync(client,
                    actionList.DataTypes.Select(x => (x.DatatypeId, x.ItemId)),
                    ((DateTimeOffset)startTime).ToDateOnly(),
                    ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _log?.Error("MidnightComputedAlertsExecutorAsync: " + ex.Message);
            }
        }
    }

    private async Task MidnightTransmissionExecutorAsync(
        SchedulerInvocationDetails schedulerInvocationDetails, CancellationToken ct)
    {
        // A missing executor is treated the same as an unavailable one. The method returns before
        // the flag is reset, so the saved time stays unchanged.
        if (!await (_transmissionExecutor?.IsAvailableAsync() ?? Task.FromResult(false)))
        {
            _log?.Error($"{nameof(MidnightTransmissionExecutorAsync)}: The upload process has been stopped because the transmission executor is unavailable.");
            return;
        }

        // Logs every transmission state change at Trace level.
        RegisterTransmissionStateChanged((id, transmitter, state) =>
        {
            _log?.Trace($"Received notification for {id} from {transmitter}: {state}");
        });

        var key = MidnightTransmissionLastExecutionTimeKey;
        var toTime = DateTimeOffset.UtcNow;
        // The window starts at the last saved end, held to no more than one day before now.
        var fromTime = GetLastExecutionTime(key);
        // Reset before both steps so that only failures from this run block saving the window.
        _midnightTransmissionFailed = false;

        await TransmitCollectionsAndAnalysesToAstraAsync(ActionTime.Midnight, schedulerInvocationDetails, fromTime, toTime, ct)
            .ConfigureAwait(false);

        await TransmitComputedAlertsToAstraAsync(ActionTime.Midnight, fromTime, toTime, ct)
            .ConfigureAwait(false);

        // Saved only when neither transmit step recorded a failure, so a failed window is sent
        // again on the next run.
        if (!_midnightTransmissionFailed)
        {
            SetLastExecutionTime(key, toTime);
        }
    }

    private async Task TransmitCollectionsAndAnalysesToAstraAsync(ActionTime time,
        SchedulerInvocationDetails schedulerInvocationDetails, DateTimeOffset fromTime, DateTimeOffset toTime,
        CancellationToken ct)
    {
        // Counts items from both action types; upload happens only if the total is above zero.
        var resultSize = 0;
        IEnumerable<CollectionDatatypeWithItem> collectionResult = Enumerable.Empty<CollectionDatatypeWithItem>();
        IEnumerable<AnalysisDatatypeWithItem> analysisResult = Enumerable.Empty<AnalysisDatatypeWithItem>();

        // Collections are handled before analyses. A failed action-list read stops the whole
        // method with the flag set, and nothing is uploaded, even data already fetched.
        foreach (var action in new List<ActionType> { ActionType.Collection, ActionType.Analysis })
        {
            var actionList = await GetActionDataTypesAsync(action, time, ct).ConfigureAwait(false);
            if (!actionList.Success)
            {
                _midnightTransmissionFailed = true;
                return;
            }
            // Collections are fetched for the 24 hours before the intended time, not for the
            // fromTime–toTime window that analyses use.
            var startTime = schedulerInvocationDetails.IntendedExecutionTimeUTC.AddDays(-1);

            try
            {
                if (action == ActionType.Collection)
                {
                    var fetchResult = await RetrieveHistoricalClientCollectionDataAsync(_defaultOrchestratorClientAppId,
                        actionList.DataTypes.Select(x => (x.DatatypeId, x.ItemId)),
                        startTime, schedulerInvocationDetails.IntendedExecutionTimeUTC, ct).ConfigureAwait(false);

                    // For each Type, keeps only the items whose CollectionId matches the newest
                    // item's. For example, items X at t3, X at t2 and Y at t1 keep the two X
                    // items. The query is deferred and runs again on every enumeration.
                    collectionResult = fetchResult.GroupBy(x => x.Type)
                        .SelectMany(collections =>
                        {
                            var newestFirst =
                                from m in collections
                                orderby m.DatatypeItem.Timestamp descending
                                select m;

                            // Each group from GroupBy has at least one element, so First() always
                            // finds an item here.
                            var id = newestFirst.First().DatatypeItem.CollectionId;

                            return newestFirst.Where(x => x.DatatypeItem.CollectionId == id);
                        });
                    // Count() enumerates the deferred query; the upload and the log message
                    // enumerate it again.
                    resultSize += collectionResult?.Count() ?? 0;
                }
                else if (action == ActionType.Analysis)
                {
                    analysisResult =
                        await RetrieveHistoricalClientAnalysisDataAsync(_defaultOrchestratorClientAppId,
                            actionList.DataTypes.Select(x => (x.DatatypeId, x.ItemId)), fromTime, toTime, ct)
                            .ConfigureAwait(false);
                    resultSize += analysisResult?.Count() ?? 0;
                }
            }
            catch (Exception ex)
            {
                _log?.Error($"{nameof(TransmitCollectionsAndAnalysesToAstraAsync)}" +
                            $"[{action}]({fromTime}, {toTime}): Occurring exception: {ex.Message}");
                // The failure is recorded but the loop goes on, so analyses still run after a
                // collection failure and results already fetched are kept.
                _midnightTransmissionFailed = true;
            }
        }

        try
        {
            // Skips the upload call when nothing was found; the upload method also checks for
            // empty input on its own.
            if (resultSize > 0)
            {
                await UploadDataToAstraAsync(collectionResult, analysisResult, ct)
                    .ConfigureAwait(false);
            }

            _log?.Trace($"{nameof(TransmitCollectionsAndAnalysesToAstraAsync)}" +
                        $" Retrieved for time ({schedulerInvocationDetails.IntendedExecutionTimeUTC}): " +
                        $"{(resultSize > 0 ? $"Found {collectionResult?.Count()} collections {analysisResult?.Count()} analyses in range ({fromTime}, {toTime}), Sent total ({resultSize}) data to the transmitter." : "No data upload")}");
        }
        catch (Exception ex)
        {
            _log?.Error($"{nameof(TransmitCollectionsAndAnalysesToAstraAsync)}" +
                        $" Retrieved for time ({schedulerInvocationDetails.IntendedExecutionTimeUTC}) then filtered for ({fromTime}, {toTime}):" +
                        $" An exception occurred while executing {nameof(UploadDataToAstraAsync)}: {ex.Message}");
            // An upload failure also keeps the window end from being saved.
            _midnightTransmissionFailed = true;
        }
    }

    /// <summary>
    ///     Transmits the computed alerts of the given time range
    /// </summary>
    private async Task TransmitComputedAlertsToAstraAsync(ActionTime time,
        DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
    {
        // On a failed read, no alerts are sent and the flag stops the window from being saved.
        var actionList = await GetActionDataTypesAsync(ActionType.ComputedAlert, time, ct).ConfigureAwait(false);
        if (!actionList.Success)
        {
            _midnightTransmissionFailed = true;
            return;
        }

        try
        {
            var resultSize = 0;
            // Uses the same fromTime–toTime window as the analyses, unlike the collections.
            var alertResult =
                await RetrieveHistoricalClientAlertDataAsync(_defaultOrchestratorClientAppId,
                    actionList.DataTypes.Select(x => (x.DatatypeId, x.ItemId)), fromTime, toTime, ct).ConfigureAwait(false);
            resultSize = alertResult?.Count() ?? 0;

            if (resultSize > 0)
            {
                await UploadDataToAstraAsync(alertResult, ct)
                    .ConfigureAwait(false);
            }

            _log?.Info($"{nameof(TransmitComputedAlertsToAstraAsync)}({fromTime}, {toTime}): " +
                       $"{(resultSize > 0 ? $"Sent {resultSize} data to the transmitter" : "No data upload")}");
        }
        catch (Exception ex)
        {
            _log?.Error($"{nameof(TransmitComputedAlertsToAstraAsync)}({fromTime}, {toTime}): " +
                        $"Occurring exception: {ex.Message}");
            _midnightTransmissionFailed = true;
        }
    }

    /// <summary>
    /// Process data and transmits a collection of collection datatypes with item and analysis collection datatypes with items to an ASTRA server.
    ///  Prepares a TransmissionRequest and sends it to the Transmission Engine using the RequestData method, which internally triggers 
    ///  the IClientRequestHandler.TransmissionRequest method. If any data or analysis data is present, 
    ///  it indicates a valid transmission and logs the transmission ID.
    /// </summary>
    /// <param name="collectionData">an instance of CollectionDatatypeWithItem involves collection of collections frame work type</param>
    /// <param name="analysisData"> an instance of AnalysisDatatypeWithItem involves collection of analysis frame work type</param>
    /// <param name="cancellationToken"> A cancellation token that can be used to cancel the operation</param>
    private async Task UploadDataToAstraAsync(
    IEnumerable<CollectionDatatypeWithItem>? collectionData,
    IEnumerable<AnalysisDatatypeWithItem>? analysisData,
    CancellationToken cancellationToken)
    {
        // Uploads only when at least one of the two inputs has an element; a null input counts as
        // empty.
        if (!(collectionData?.Any() ?? false) && !(analysisData?.Any() ?? false))
        {
            return;
        }

        // Collections and analyses go together in one transmission, using the standard bundle
        // schema at Standard priority.
        var tId = await TransmitCollectionAndAnalysisDatatypeItems(
                new ClientInformation(_defaultOrchestratorClientAppId,
                    _productName,
                    _productVersion),
                TransmissionExecutor.InitTDUConfiguration(TransmissionExecutor.SchemaId.RENLABEXStandardBundleId,
                    Priority.Standard),
                collectionData,
                analysisData,
                cancellationToken)
            .ConfigureAwait(false);

        _log?.Info(
            $"{nameof(UploadDataToAstraAsync)}[{nameof(CollectionDatatypeWithItem)} + {nameof(AnalysisDatatypeWithItem)}]: transmissionId = [{tId}]");
    }

    /// <summary>
    /// Process data and transmits a collection of alert datatypes with items to an ASTRA server.
    ///  Prepares a TransmissionRequest and sends it to the Transmission Engine using the RequestData method, which internally triggers 
    ///  the IClientRequestHandler.TransmissionRequest method. If any alert data is present, 
    ///  it indicates a valid transmission and logs the transmission ID.
    /// </summary>
    /// <param name="data">an instance of IAlertDatatypeItem involves collection of alerts frame work type</param>
    /// <param name="cancellationToken"> A cancellation token that can be used to cancel the operation</param>
    private async Task UploadDataToAstraAsync(
        IEnumerable<AlertDatatypeWithItem>? data, CancellationToken cancellationToken)
    {
        if (!(data?.Any() ?? false))
        {
            return;
        }

        // A caller that passes CancellationToken.None gets the executor's shared token instead.
        var token = cancellationToken == CancellationToken.None ? _tokenSource.Token : cancellationToken;
        // Alerts use their own schema at High priority, separate from the collection and analysis
        // bundle.
        var tId = await TransmitAlertDatatypeItems(
                new ClientInformation(_defaultOrchestratorClientAppId,
                    _productName,
                    _productVersion),
                TransmissionExecutor.InitTDUConfiguration(TransmissionExecutor.SchemaId.AlertsId, 
                    Priority.High),
                data,
                token)
            .ConfigureAwait(false);

        _log?.Info($"{nameof(UploadDataToAstraAsync)}[{nameof(AlertDatatypeWithItem)}]: transmissionId = [{tId}]");
    }

    private DateTimeOffset GetLastExecutionTime(string key)
    {
        // Stays MinValue if reading the stored value throws; the clamp below then turns it into
        // one day ago.
        var resultTime = DateTimeOffset.MinValue;
        var currentTime = DateTimeOffset.UtcNow;
        var oneDayAgo = currentTime.AddDays(-1);

        lock (_dataPersistentStoreLock)
        {
            if (!_persistentStore.ContainsKey(key))
            {
                // With no saved key, for example on the first run, the window starts one day
                // before now.
                resultTime = oneDayAgo;
            }
            else
            {
                try
                {
                    resultTime = _persistentStore.GetValue<DateTimeOffset>(key);
                }
                catch (Exception ex)
                {
                    _log
                        ?.Error("Occur exception while getting key " + key + $": {ex.Message}");
                }
                // Older values are raised to one day ago. For example, a value saved 30 h ago
                // gives a start 24 h ago, so a window never covers more than a day.
                resultTime = resultTime < oneDayAgo ? oneDayAgo : resultTime;
            }
        }

        return resultTime;
    }

    private void SetLastExecutionTime(string key, DateTimeOffset dateTimeOffset)
    {
        lock (_dataPersistentStoreLock)
        {

            // Remove and set each have their own try block, so a failed remove is logged and the
            // set is still attempted.
            try
            {
                if (_persistentStore.ContainsKey(key))
                {
                    _persistentStore.Remove(key);
                }
            }
            catch (Exception ex)
            {
                _log
                    ?.Error("Occur exception while deleting key " + key + $": {ex.Message}");
            }
            try
            {
                _persistentStore.SetValue(key, dateTimeOffset);
            }
            catch (Exception ex)
            {
                _log
                    ?.Error("Occur exception while setting key " + key + $": {ex.Message}");
            }
        }
    }
}
