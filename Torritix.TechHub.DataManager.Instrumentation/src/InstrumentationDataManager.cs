/*
 * Implements a plugin that stores and serves instrumentation data on top of BaseDataManager. When
 * the base raises an Initialized notification, OnBaseInitialized gets the native data store and
 * runs the table-creation, known-application, configuration-profile and SMI-policy steps one after
 * another, blocking on each. It signals readiness only when the base flag and four table fields
 * are all set. Every public query first links the caller's token and awaits WaitForStartAsync. It
 * then builds database parameters and reads or deletes rows in the schedule-requests, datatypes or
 * instrumentation-results table, mapping each row to a request record, a state or a collection
 * item. OnStopPlugin cancels and clears the shared _tokenSource that the initialization waits use.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Extensions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.DataManager;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;
using static Torritix.TechHub.Sdk.Common.ApplicationContracts;
using ClientApplication =
    Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler.ClientApplication;
using IAgent = Torritix.Client.Framework.Interfaces.IAgent;
using IAgentPlugin = Torritix.Client.Framework.Common.IAgentPlugin;
using IDataManager = Torritix.TechHub.Instrumentation.Interfaces.IDataManager;
using InitializationNotificationSupport =
    Torritix.TechHub.Sdk.Common.PluginInterfaces.InitializationNotificationSupport;
using InitializationState = Torritix.TechHub.Sdk.Common.PluginInterfaces.InitializationState;
using InitializationStateEventArgs = Torritix.TechHub.Sdk.Common.PluginInterfaces.InitializationStateEventArgs;
using InstrumentationPlugin = Torritix.TechHub.Common.PluginInformation.Instrumentation.DataManager;
using IObserver = System.IObserver<(Torritix.TechHub.Sdk.Common.Identifiers.DatatypeId, System.Collections.Generic.IEnumerable<Torritix.TechHub.Common.Utilities.ItemAndAppIds<Torritix.TechHub.Common.PluginInterfaces.Instrumentation.ICollectionDatatypeItem>>)>;

#endregion

namespace Torritix.TechHub.DataManager;

/// <summary>
///     This is the Instrumentation Data Manager plugin.  This plugin provides access to the instrumentation data
///     and manages the instrumentation tables.
/// </summary>
[DtpPlugin("{2f2b6c6b-b306-4a6c-933a-71ac7ae1db30}", Name, "Provides access to instrumentation data and entity methods")]
[DtpPublisher]
[PublishedInterface(typeof(IDataManager), typeof(IPrivateDataStreamingSupport))]
[PluginRequires(Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}", Version = "3.1.3.8174", AllowDynamicResolving = false)]
public sealed partial class InstrumentationDataManager
    : BaseDataManager,
        IDataManager,
        IAgentPlugin,
        IPrivateDataStreamingSupport
{
    #region Private Constants

    /// <summary>
    ///     The name of this instrumentation plugin
    /// </summary>
    private const string Name = "Instrumentation Data Manager Plugin";

    /// <summary>
    ///     The log id for this instrumentation plugin
    /// </summary>
    private const string LogId = "InstrDataManager";

    /// <summary>
    ///     The description of this instrumentation plugin
    /// </summary>
    private const string Description = "Provides access to instrumentation data and entity methods";

    #endregion

    #region Tables

    /// <summary>
    ///     The native instrumentation data repository
    /// </summary>
    private IDataTable? _instrumentationResults;

    /// <summary>
    ///     The native known clients repository
    /// </summary>
    private IDataTable? _requestingAppIds;

    /// <summary>
    ///     The native schedule requests repository
    /// </summary>
    private IDataTable? _scheduleRequests;

    /// <summary>
    ///     The native datatypes state repository
    /// </summary>
    private IDataTable? _datatypes;

    /// <summary>
    ///     The native collection SMI policies repository
    /// </summary>
    private IDataTable? _collectionSmiPolicies;

    #endregion

    #region Sub-Agent Support

    /// <inheritdoc />
    protected override string SubAgentKey => @"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\DTP.Instrumentation.SubAgent";

    #endregion

    #region Known Applications

    /// <summary>
    ///     The so-called "well-known" client application ids
    /// </summary>
    private readonly List<ClientApplication> _knownApplications =
    [
        ..KnownApplications,
        new ClientApplication(new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"),
            "SampleSubAgent"),
        new ClientApplication(new ClientAppId("{0d215ac8-a3ed-4c31-8084-eb541d929f55}"),
            "TransmissionSampleSubAgent")
    ];

    #endregion

    #region Configuration Profiles

    /// <summary>
    ///     Well-known configuraton profiles
    /// </summary>
    private readonly List<ConfigurationProfile> _knownConfigurationProfiles =
    [
        new()
        {
            // Each profile pairs a fixed ProfileId and name with its associated client
            // applications and an Enabled state. Profiles built with Enumerable.Empty carry no
            // datatype ids, while the others list ids taken from metadata through GetDatatypeId.
            // The last profile names its second application by the same ClientAppId and name as an
            // entry in _knownApplications.
            ProfileId = new ProfileId("{eedefee9-4dfa-4d59-bdc6-3049e036b661}"), ProfileName = "DDV_Data_Parity",
            AssociatedClientApplications = [Application("DDVLite")],
            DatatypeIds = Enumerable.Empty<DatatypeId>(),
            State = ProfileState.Enabled
        },
        new()
        {
            ProfileId = new ProfileId("{599310a2-83da-47e6-aef4-b4b09aa6ce81}"), ProfileName = "Dominator_Data_Parity",
            AssociatedClientApplications = [Application("Dominator")],
            DatatypeIds =
            [
                GetDatatypeId<LogicalDriveDynamicInfo>(),
                GetDatatypeId<LogicalDriveStaticInfo>()
            ],
            State = ProfileState.Enabled
        },
        new()
        {
            ProfileId = new ProfileId("{82144297-65d3-4375-94ee-edab141659dc}"),
            ProfileName = "RalveZa_Data_Parity",
            AssociatedClientApplications = [Application("RalveZa")],
            DatatypeIds =
            [
                GetDatatypeId<BiosEventData>()
            ],
            State = ProfileState.Enabled
        },
        new()
        {
            ProfileId = new ProfileId("{c1e7d073-1353-44b6-af88-d1370796df39}"), ProfileName = "Nova_Data_Parity",
            AssociatedClientApplications = [Application("Nova")],
            DatatypeIds =
            [
                GetDatatypeId<BiosEventData>()
            ],
            State = ProfileState.Enabled
        },
        new()
        {
            ProfileId = new ProfileId("{5685d738-b202-4eb9-bf95-c5969a20adc4}"), ProfileName = "INSTA_Data_Parity",
            AssociatedClientApplications = [Application("IntelligentAndSmartTelemetryAcquisition")],
            DatatypeIds = Enumerable.Empty<DatatypeId>(),
            State = ProfileState.Enabled
        },
        new()
        {
            ProfileId = new ProfileId("{a7c31acf-6126-49b3-be8b-ccb1ff21eb5f}"), ProfileName = "Generic_Profile",
            AssociatedClientApplications =
            [
                Application("SupportAssist"),
                new ClientApplication(new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"),
                    "SampleSubAgent")
            ],
            DatatypeIds = Enumerable.Empty<DatatypeId>(),
            State = ProfileState.Enabled
        }
    ];

    /// <summary>
    ///     The data parity Configuration Profiles' repository
    /// </summary>
    private ConfigurationProfileDataManagerHelper? _configurationProfiles;

    #endregion

    #region Retention Policy Support

    /// <summary>
    ///     The default retention period for instrumentation data
    /// </summary>
    private readonly TimeSpan _retentionDuration = TimeSpan.FromDays(30);

    #endregion

    #region Initialization Notification Support

    /// <summary>
    ///     Indicates that the base data manager has been initialized.
    /// </summary>
    private bool _baseInitialized;

    // Notification support
    private readonly InitializationNotificationSupport _notificationSupport;

    #endregion

    #region Constructor

    /// <summary>
    /// Passes the log id, the combined collection-request and streaming support flags, and the
    /// "Instrumentation" name to the base. Initialization work is not done here; it is deferred to
    /// OnBaseInitialized.
    /// </summary>
    public InstrumentationDataManager(IAgent agent)
        : base(LogId, SupportFlags.CollectionRequestSupport | SupportFlags.StreamingSupport, "Instrumentation")
    {
        // Readiness takes five conditions: the base flag plus non-null results, schedule-requests,
        // datatypes and configuration-profile fields. _requestingAppIds and _collectionSmiPolicies
        // are not among them.
        _notificationSupport = new InitializationNotificationSupport(this, _log, new[]
        {
            new InitializationNotificationCondition("BaseDataManager initialized", () => _baseInitialized),
            new InitializationNotificationCondition("Instrumentation Results Table ready",
                () => _instrumentationResults != null),
            new InitializationNotificationCondition("Schedule Requests Table ready",
                () => _scheduleRequests != null),
            new InitializationNotificationCondition("Datatype Table ready", () => _datatypes != null),
            new InitializationNotificationCondition("Configuration Profiles Table ready",
                () => _configurationProfiles != null)
        });
        // Re-raises the helper's state notifications through this class's own
        // InitializationStateNotification event, using SafeInvoke, so subscribers see the helper's
        // readiness signal.
        _notificationSupport.InitializationStateNotification +=
            (s, e) => InitializationStateNotification.SafeInvoke(s, e);
        // Subscribes to the base class's event, so OnBaseInitialized runs on every base state
        // change and filters for Initialized itself.
        base.InitializationStateNotification += (_, e) => OnBaseInitialized(e.CurrentState);
    }

    #endregion

    #region IRegistrationSupport

    /// <summary>
    /// Returns the fixed 30-day _retentionDuration. ValueTask.FromResult completes synchronously
    /// without allocating a Task.
    /// </summary>
    public ValueTask<TimeSpan> GetRetentionDurationAsync()
    {
        return ValueTask.FromResult(_retentionDuration);
    }

    #endregion

    #region Plugin Overrides

    /// <summary>
    ///     Data store provider from the configured data store
    /// </summary>
    private IDataStoreProvider? _dataStoreProvider;

    /// <summary>
    ///     Native data store to use
    /// </summary>
    private IDataStore? _nativeDataStore;

    /// <summary>
    /// Creates a throwaway T only to read its metadata DatatypeId. It is static because the
    /// _knownConfigurationProfiles field initializers that call it cannot use instance members.
    /// </summary>
    private static DatatypeId GetDatatypeId<T>() where T : IMetadataProvider<CollectionDatatypeMetadata>, new()
    {
        return new T().Metadata.DatatypeId;
    }

    public AgentPluginInfo GetAgentPluginInfo()
    {
        // Name and description come from the private constants, and the GUID comes from the
        // InstrumentationPlugin alias.
        return new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = InstrumentationPlugin.Guid,
            PluginVersion = "3.1.3.8174",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "3.1.3.8174"
        };
    }

    /// <inheritdoc />
    public void OnStartPlugin()
    {
        _log.Trace("OnStartPlugin: Starting...");

        // The Disposable writes the "Started" trace when the scope ends, so the two traces bracket
        // the method body, which is empty here.
        using var _ = new Disposable(() => _log.Trace("OnStartPlugin: Started"), _log);
    }

    /// <inheritdoc />
    public void OnStopPlugin()
    {
        _log.Trace("OnStopPlugin: Stopping...");

        // Because of the using, the "Stopped" trace is written after the token source below has
        // been cancelled and cleared.
        using var _ = new Disposable(() => _log.Trace("OnStopPlugin: Stopped"), _log);

        // Cancelling first makes the blocking Wait calls in OnBaseInitialized that share this
        // token throw. The source is then disposed and nulled, so a second stop finds null and
        // does nothing.
        _tokenSource?.Cancel();
        _tokenSource?.Dispose();
        _tokenSource = null;
    }

    #endregion

    #region Custom Code

    /// <summary>
    ///     Base Data Manager Initialization notification handler
    /// </summary>
    /// <param name="state">Initialization state</param>
    private void OnBaseInitialized(InitializationState state)
    {
        // Any state other than Initialized is ignored. This handler therefore does its work only
        // on the base's Initialized notification.
        if (state != InitializationState.Initialized)
        {
            return;
        }

        _baseInitialized = state == InitializationState.Initialized;
        // This token comes from the same _tokenSource that OnStopPlugin cancels. Stopping the
        // plugin therefore aborts whichever initialization Wait is in progress.
        var cancellationToken = _tokenSource.Token;

        try
        {
            // A data store that is not an IDataStoreProvider, or a provider with no DataStore,
            // throws here. The catch below logs the exception, the table fields stay null and no
            // readiness signal is raised.
            _dataStoreProvider = _dataStore as IDataStoreProvider ??
                                 throw new UnavailablePluginDependencyException(
                                     "IDataStoreProvider is not provided by DataStorePlugin");
            _nativeDataStore = _dataStoreProvider.DataStore ??
                               throw new PluginNotReadyException(
                                   "$IDataStore is not provided by IDataStoreProvider");

            // Each async step is waited on synchronously, on the thread that raised the base
            // notification. A step starts only after the previous one has finished, and a failure
            // or cancellation skips all later steps.
            _notificationSupport.WaitOnFastStartupAsync(cancellationToken).Wait(cancellationToken);
            CreateInstrumentationTablesAsync(cancellationToken).Wait(cancellationToken);
            AddKnownAppsAsync(_knownApplications, cancellationToken).Wait(cancellationToken);
            AddConfigurationProfilesAsync(_knownConfigurationProfiles, cancellationToken)
                .Wait(cancellationToken);
            PopulateCollectionSmiPoliciesTableAsync(cancellationToken).Wait(cancellationToken);

            // Checks all five constructor conditions again. If any is still false,
            // SignalInitialization is not called from this handler.
            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception e)
        {
            // Catches everything, including the OperationCanceledException thrown by Wait on
            // cancellation and the AggregateException wrapping a failed step. The exception is
            // logged at error and debug level and not rethrown to the event raiser.
            _log
                .Error("An exception occurred while initializing InstrumentationDataManager")
                .Debug(e);
        }
    }

    #endregion

    #region IDataManager

    /// <inheritdoc />
    public async IAsyncEnumerable<CollectionRequestData> LoadCollectionRequestsAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The using disposes the linked source when enumeration ends or the caller stops early.
        // useToken is passed to every later call.
        using var tokenSource = LinkToken(cancellationToken);
        var useToken = tokenSource.Token;

        await _notificationSupport.WaitForStartAsync(useToken);

        // The only filter is ClientAppId compared with "<>" against a parameter created with a
        // null value.
        IDbDataParameter nullParameter = await CreateParameterAsync<string>(ScheduleRequestRecord.ClientAppId, null, cancellationToken: useToken);

        using var dataSet = await _scheduleRequests
            .ReadRecordAsync(
                new[]
                {
                    new ValueTuple<IDbDataParameter, string>(nullParameter, "<>")
                },
                cancellationToken: useToken);

        // Only the first table of the returned DataSet is read. The null-conditional checks let a
        // missing table or row collection produce an empty sequence instead of throwing.
        var dataTable = dataSet.Tables[0];
        if (dataTable?.Rows != null)
        {
            _log.Trace($"Reading {dataTable.Rows.Count} collection requests ...");
            // DataRowCollection is non-generic, so Cast<DataRow> is needed to enumerate typed
            // rows.
            foreach (var dataRow in Enumerable.Cast<DataRow>(dataTable.Rows))
            {
                // Maps the schedule-request columns into the record. Received goes through
                // Nullable.Value, so a row with no Received value throws InvalidOperationException
                // and ends the enumeration.
                var value = new CollectionRequestData
                (
                    dataRow.GetClientAppIdField(ScheduleRequestRecord.ClientAppId),
                    dataRow.GetDatatypeIdField(ScheduleRequestRecord.DatatypeId),
                    dataRow.GetItemIdField(ScheduleRequestRecord.ItemId),
                    dataRow.GetTimeSpanField(ScheduleRequestRecord.Interval),
                    dataRow.GetTimeSpanField(ScheduleRequestRecord.Duration)
                ) { RequestId = dataRow.GetCollectionRequestIdField(ScheduleRequestRecord.RequestId), Received = dataRow.GetDateTimeOffsetField(ScheduleRequestRecord.Received)!.Value };

                _log.Trace((string) $"request: {value}");

                // Rows are yielded one at a time at the consumer's pace, while the DataSet stays
                // alive until the iterator finishes.
                yield return value;
            }
        }

        // The null-conditional prints an empty count when the DataSet had no table.
        _log.Trace($"Found {dataTable?.Rows.Count} collection requests");
        (nullParameter as IDisposable)?.Dispose();
    }

    /// <inheritdoc />
    public async Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId,
        CancellationToken cancellationToken)
    {
        using var tokenSource = LinkToken(cancellationToken);
        var useToken = tokenSource.Token;

        await _notificationSupport.WaitForStartAsync(useToken);

        _log.Trace($"{nameof(LoadDatatypeStateAsync)}: Restoring datatype {datatypeId} state ...");
        // Looks up datatypes rows whose DatatypeId equals the argument. The parameter is created
        // inline and awaited before the read starts.
        using var parameterDataSet = await _datatypes.ReadRecordAsync(
            new[]
            {
                new ValueTuple<IDbDataParameter, string>(
                    await CreateParameterAsync("DatatypeId", datatypeId, useToken), "=")
            },
            cancellationToken: useToken);

        var dataTable = parameterDataSet.Tables[0];

        // A missing table, an empty table or a null first row all mean the datatype has no saved
        // state, so Idle is returned.
        if (dataTable?.Rows == null ||
            dataTable.Rows.Count == 0 ||
            dataTable.Rows[0] == null)
        {
            return DatatypeState.Idle;
        }

        // Only the first matching row is used, and any further rows are ignored. The integer State
        // column is cast straight to the enum, so a stored value n becomes the member whose
        // underlying value is n.
        var datatypeState = (DatatypeState) dataTable.Rows[0].GetIntegerField("State");
        _log.Trace($"Datatype: {datatypeId}: State: {datatypeState}");

        return datatypeState;
    }

    /// <inheritdoc />
    public async Task RemoveCollectionRequestsAsync(DatatypeId datatypeId, ClientAppId clientAppId,
        ItemId itemId,
        CancellationToken cancellationToken)
    {
        using var tokenSource = LinkToken(cancellationToken);
        var useToken = tokenSource.Token;

        await _notificationSupport.WaitForStartAsync(useToken);

        _log.Trace($"{nameof(RemoveCollectionRequestsAsync)}: Removing request by client {clientAppId}");
        // ClientAppId is always the primary "=" condition. The optional conditions below narrow
        // the delete further.
        IDbDataParameter paramClientAppId =
            await CreateParameterAsync("ClientAppId", clientAppId, useToken);
        var conditionParameters = new List<IDbDataParameter>();
        // With a null datatypeId and a non-specific itemId, no extra conditions are added, so
        // every schedule request of that client is deleted.
        if (datatypeId != null)
        {
            conditionParameters.Add(await CreateParameterAsync("DatatypeId", datatypeId,
                useToken));
        }

        if (itemId.IsSpecific)
        {
            conditionParameters.Add(
                await CreateParameterAsync("ItemId", itemId, useToken));
        }

        // When no extra conditions were added, null is passed instead of an empty array. The call
        // returns the number of deleted rows.
        var rows = await _scheduleRequests.DeleteRecordAsync(paramClientAppId, "=",
            conditionParameters.Any() ? conditionParameters.ToArray() : null,
            cancellationToken: useToken);
        // Deleting nothing counts as a failure. The message is logged and then thrown as
        // NoRecordsDeletedException to the caller.
        if (rows == 0)
        {
            var e = $"Cannot remove {clientAppId} client request as it doesn't exist for datatype {datatypeId}";
            _log.Error("Cannot remove client request as it doesn't exist").Debug(e);
            throw new NoRecordsDeletedException(e);
        }

        var logMessage = $"Removed {rows} client {clientAppId} requests for datatype {datatypeId}";
        // Exactly one deleted row is the expected case and is logged as Info. Any other count, for
        // example three rows removed by a broad filter, is logged as a Warning.
        if (rows != 1)
        {
            _log.Warning(logMessage);
        }
        else
        {
            _log.Info(logMessage);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<CollectionRequestData> RetrieveCollectionRequestAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId, ItemId itemId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var tokenSource = LinkToken(cancellationToken);
        var useToken = tokenSource.Token;

        await _notificationSupport.WaitForStartAsync(useToken);

        IDbDataParameter paramClientAppId =
            await CreateParameterAsync(ScheduleRequestRecord.ClientAppId, clientAppId, useToken);
        var conditionParameters = new List<IDbDataParameter>();

        // Comparing against null! is an ordinary null check. A null datatypeId just leaves the
        // datatype out of the filter.
        if (datatypeId != null!)
        {
            conditionParameters.Add(await CreateParameterAsync(ScheduleRequestRecord.DatatypeId, datatypeId,
                useToken));
        }

        if (itemId.IsSpecific)
        {
            conditionParameters.Add(
                await CreateParameterAsync(ScheduleRequestRecord.ItemId, itemId, useToken));
        }

        // TakeWhile checks useToken before each row, so after cancellation the sequence ends
        // quietly instead of throwing from this method.
        var readRequests = AsyncEnumerable.TakeWhile(_scheduleRequests
                .ReadRecordsAsync(paramClientAppId, "=",
                    conditionParameters.Any() ? conditionParameters.ToArray() : null,
                    cancellationToken: useToken)!,
            _ => !useToken.IsCancellationRequested);

        await foreach (var dataRow in readRequests)
        {
            // Uses the same column mapping as LoadCollectionRequestsAsync, including the
            // Nullable.Value read of Received, which throws when that column is null.
            yield return new CollectionRequestData
            (
                dataRow.GetClientAppIdField(ScheduleRequestRecord.ClientAppId),
                dataRow.GetDatatypeIdField(ScheduleRequestRecord.DatatypeId),
                dataRow.GetItemIdField(ScheduleRequestRecord.ItemId),
                dataRow.GetTimeSpanField(ScheduleRequestRecord.Interval),
                dataRow.GetTimeSpanField(ScheduleRequestRecord.Duration)
            ) { RequestId = dataRow.GetCollectionRequestIdField(ScheduleRequestRecord.RequestId), Received = dataRow.GetDateTimeOffsetField(ScheduleRequestRecord.Received)!.Value };
        }
    }

    /// <inheritdoc />
    public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveSavedCollectionDataAsync(
        DatatypeId datatypeId, ItemId itemId,
        DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken)
    {
        // Drops the row ids from the paired sequence lazily. Rows are still read one at a time as
        // the caller enumerates.
        return RetrieveSavedCollectionDataWithIdsAsync(datatypeId, itemId, from, to, cancellationToken)
            .Select(x => x.Item2);
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<(long, ICollectionDatatypeItem)> RetrieveSavedCollectionDataWithIdsAsync(
        DatatypeId datatypeId, ItemId itemId,
        DateTimeOffset from, DateTimeOffset to,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var tokenSource = LinkToken(cancellationToken);
        var useToken = tokenSource.Token;

        await _notificationSupport.WaitForStartAsync(useToken);

        // All four parameters are bound before the query. Both timestamp parameters use the same
        // Timestamp column name, and their values are the ToUnix forms of from and to.
        IDbDataParameter parameterDatatypeId =
            await CreateParameterAsync(InstrumentationConstants.Collection.DatatypeId, datatypeId!, useToken);
        IDbDataParameter parameterItemId =
            await CreateParameterAsync(InstrumentationConstants.Collection.ItemId, itemId, useToken);
        // collection timestamp is ordered with greater or equal to `from`
        IDbDataParameter parameterTimestampBegin =
            await CreateParameterAsync(InstrumentationConstants.Collection.Timestamp, from.ToUnix(), useToken);
        // and not later than `to`
        IDbDataParameter parameterTimestampEnd =
            await CreateParameterAsync(InstrumentationConstants.Collection.Timestamp, to.ToUnix(), useToken);

        // The query is DatatypeId equal AND ItemId equal AND Timestamp >= from AND Timestamp <=
        // to, ordered by Timestamp. Both ends are inclusive, so when from equals to only rows
        // stamped at exactly that instant are returned.
        var readRecords = _instrumentationResults.ReadRecordsAsync(parameterDatatypeId, "=",
            new[]
            {
                new ValueTuple<IDbDataParameter, string>(parameterItemId, "="),
                new ValueTuple<IDbDataParameter, string>(parameterTimestampBegin, ">="),
                new ValueTuple<IDbDataParameter, string>(parameterTimestampEnd, "<=")
            },
            "AND", "AND",
            orderBy: InstrumentationConstants.Collection.Timestamp,
            cancellationToken: useToken);
        // A null reader is treated as no data, and the caller gets an empty sequence.
        if (readRecords == null)
        {
            yield break;
        }

        await foreach (var response in readRecords)
        {
            // The row id is read once and used both inside the item and as the first element of
            // the yielded pair.
            var id = response.GetIntegerField(InstrumentationConstants.Collection.Id);

            // The stored bytes are put into SerializedBlob as they are. Timestamp goes through
            // Nullable.Value, so a row without a timestamp throws.
            var value = new CollectionDatatypeItem
            {
                Id = id,
                ItemId = response.GetItemIdField(InstrumentationConstants.Collection.ItemId),
                Timestamp = response.GetDateTimeOffsetField(InstrumentationConstants.Collection.Timestamp)!.Value,
                Interval = response.GetTimeSpanField(InstrumentationConstants.Collection.Interval),
                SerializedBlob = response.GetByteArrayField(InstrumentationConstants.Collection.Data)!
            };

            yield return (id, value);
        }
    }

    /// <inheritdoc />
    public async Task<IEnumerable<(long, ICollectionDatatypeItem)>> RetrieveSavedCollectionDataWithIdsInBulkAsync(
        DatatypeId datatypeId, ItemId itemId,
        DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken)
    {
        // Buffers the whole streamed result into a list before returning, so memory grows with the
        // number of matching rows. The same token also cancels the buffering.
        return await RetrieveSavedCollectionDataWithIdsAsync(datatypeId, itemId, from, to, cancellationToken)
            .ToListAsync(cancellationToken);
    }

    #endregion

    #region IPrivateDataStreamingSupport

    /// <summary>
    /// For each datatype, holds the list of observers that receive private streams of item and
    /// application id batches for that datatype.
    /// </summary>
    private readonly Dictionary<DatatypeId, List<IObserver>> _privateStreaming = [];

    /// <summary>
    /// Keyed by subscription id. Each entry keeps the datatype next to the observer, which is the
    /// key needed to reach the matching list in _privateStreaming.
    /// </summary>
    private readonly Dictionary<DatatypeSubscriptionId, (DatatypeId, IObserver)> _privateStreamingSubscriptions =
        [];

    #endregion

    #region IPrivateDataManager

    /// <inheritdoc />
    public async IAsyncEnumerable<long> RetrieveCollectionDataIdsAsync(DatatypeId datatypeId,
        IEnumerable<ICollectionDatatypeItem> items,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var tokenSource = LinkToken(cancellationToken);
        var useToken = tokenSource.Token;

        await _notificationSupport.WaitForStartAsync(useToken);

        _log.Trace((string) $"cancellationRequested = {useToken.IsCancellationRequested}");

        _log.Trace((string) $"foreach start");
        // Items are handled in order until the token is cancelled. Items after the cancellation
        // point are never queried.
        foreach (var item in items.TakeWhile(_ => !useToken.IsCancellationRequested))
        {
            // Runs a separate query for each item, with fresh parameters matching DatatypeId, the
            // item's ItemId and its exact Unix timestamp. Only the Id column is selected, ordered
            // by Timestamp.
            var values = _instrumentationResults
                .ReadTimeStampedSingleResultAsync(
                    new[]
                    {
                        new ValueTuple<IDbDataParameter, string>(
                            await CreateParameterAsync(InstrumentationConstants.Collection.DatatypeId,
                                datatypeId, useToken), "="),
                        new ValueTuple<IDbDataParameter, string>(
                            await CreateParameterAsync(InstrumentationConstants.Collection.ItemId,
                                item.ItemId!, useToken), "="),
                        new ValueTuple<IDbDataParameter, string>(
                            await CreateParameterAsync(InstrumentationConstants.Collection.Timestamp,
                                item.Timestamp.ToUnix(), useToken), "=")
                    },
                    InstrumentationConstants.Collection.Id,
                    orderBy: InstrumentationConstants.Collection.Timestamp,
                    cancellationToken: useToken);

            await foreach (var value in values)
            {
                // Each returned row's timestamp is checked again against the item. Rows that
                // differ, and all rows after cancellation, are skipped with continue rather than
                // ending the loop.
                if (useToken.IsCancellationRequested ||
                    value.GetIntegerField(InstrumentationConstants.Collection.Timestamp) !=
                    item.Timestamp.ToUnix())
                {
                    continue;
                }

                _log.Trace((string) $"dataRow start");
                // One id is yielded for each matching row. An item stored several times at the
                // same timestamp gives several ids, and an item with no stored row gives none.
                yield return value.GetIntegerField(InstrumentationConstants.Collection.Id);
                _log.Trace((string) $"dataRow end");
            }
        }

        _log.Trace((string) $"foreach end");
    }

    #endregion
}
