using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using PluginConditions = Torritix.Client.Framework.Common.PluginConditions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Common.Utilities.Observability;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.Configuration;
using Newtonsoft.Json;

namespace Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;

/// <summary>
/// Data manager base class.
/// Provides default implementations for a data manager.
/// </summary>
public abstract class BaseDataManager : IStreamingSupport, IRegistrationSupport, IInitializationNotificationSupport
{
    /// <summary>
    /// Gets or sets the Framework Agent.
    /// </summary>
    protected readonly IAgent _agent = AgentInstance.Current;

    private readonly IConfigurationManager _configurationManager = new ConfigurationManager();

    /// <summary>
    /// Debug helper bound to this data manager's log.
    /// </summary>
    protected readonly DebugEx DebugEx;

    /// <summary>
    /// Instance of the DtpData.
    /// </summary>
    protected IDataStorePlugin _dataStore;

    /// <summary>
    /// Attributes for cleanup service.
    /// </summary>
    protected readonly TimeSpan _cleanupInterval = TimeSpan.FromDays(3);

    /// <summary>
    /// Base logger to be used for all side effects.
    /// </summary>
    protected readonly IDtpLog _log;

    /// <summary>
    /// Use to dispose plugin data access for the registration key.
    /// </summary>
    private readonly string _registrationKey;

    private readonly PluginDependencyHelper _pluginHelper;

    /// <summary>
    /// Token used for cancelling tasks etc. taking remainder of object lifetime.
    /// </summary>
    protected CancellationTokenSource _tokenSource = new();

    /// <summary>
    /// Allow our derived sub-agent's DM implementation to notified when it's safe to
    /// start processing again.
    /// </summary>
    private readonly InitializationNotificationSupport _notificationSupport;

    /// <summary>
    /// Use to dispose watches for this data manager object.
    /// </summary>
    private IDisposable? _watchDispose;

    /// <summary>
    /// Track whether we've checked our subagents's datamanager registration key for registration.
    /// </summary>
    private bool _registrationKeyChecked = false;

    /// <summary>
    /// Track whether we've already kicked off the scheduled cleanup task.
    /// Prevents multiple concurrent cleanup tasks.
    /// </summary>
    private Task? _scheduledCleanup;

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseDataManager" /> class.
    /// </summary>
    /// <param name="logId">Log id to use in the IDtpLog input parameter.</param>
    protected BaseDataManager(string logId)
        : this(logId, SupportFlags.None)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseDataManager" /> class.
    /// </summary>
    /// <param name="logId">Log id to use in the IDtpLog input parameter.</param>
    /// <param name="supportFlags">Support flags indicating if streaming, registration, or both are supported.</param>
    /// <exception cref="ArgumentException">Throws an exception when the registration flags are set but the subagent name is not provided.</exception>
    protected BaseDataManager(string logId, SupportFlags supportFlags)
        : this(logId, supportFlags, subagentName: null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BaseDataManager" /> class.
    /// </summary>
    /// <param name="logId">Log id to use in the IDtpLog input parameter.</param>
    /// <param name="supportFlags">Support flags indicating if streaming, registration, or both are supported.</param>
    /// <param name="subagentName">Provide the name of the SubAgent in the format SubAgentName+"_"+"Support Pack Name" for registration purpose. (i.e. TaskUsage_TechHubCoreModule).</param>
    /// <exception cref="ArgumentException">Throws an exception when the registration flags are set but the subagent name is null or empty.</exception>
    protected BaseDataManager(string logId, SupportFlags supportFlags, string? subagentName)
    {
        // Only null is rejected; an empty name passes this check.
        if ((supportFlags & SupportFlags.Registration) == SupportFlags.Registration && subagentName is null)
        {
            throw new ArgumentException("subagentName should be provided to support registration");
        }

        _log = DtpLog.Create(logId);

        DebugEx = new DebugEx(_log);

        // The agent doesn't have a list on DM derivations since they are only known at runtime, so defer all validation until OnDataStoreInitialized
        _registrationKey = string.IsNullOrWhiteSpace(SubAgentKey)
            ? null!
            : Path.Join(SubAgentKey, "Registration");

        _notificationSupport = new InitializationNotificationSupport(
            this,
            _log,
            [
                new InitializationNotificationCondition("DataStore plugin ready", () => _dataStore is not null),
                new InitializationNotificationCondition("Registration Key Checked", () => _registrationKeyChecked || (supportFlags & SupportFlags.Registration) != SupportFlags.Registration),
            ]);

        // The handler is forwarded through a lambda, so subscribers attached to this class later
        // still get notified; the field is read at the moment the event is raised.
        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

        // When a flag is off, the property holds null and the matching ThrowIf... guard throws
        // NotImplementedException on use.
        Streaming = (supportFlags & SupportFlags.Streaming) == SupportFlags.Streaming ? new(_log) : default!;
        Registration = (supportFlags & SupportFlags.Registration) == SupportFlags.Registration ? new(_log, subagentName!) : default!;

        _pluginHelper = new PluginDependencyHelper(
            _agent,
            _log,
            [typeof(IDataStorePlugin)],
            e =>
            {
                // Note: DataStore is not guaranteed to be .Initialized before the SubAgent.
                if (e.CurrentState is not InitializationState.Initialized)
                {
                    return;
                }

                OnDataStoreInitialized(_pluginHelper.GetPlugin<IDataStorePlugin>()!);
            });
    }

    /// <summary>
    /// Gets the support for streaming.
    /// </summary>
    protected StreamingSupport Streaming { get; init; }

    /// <summary>
    /// Gets the support for client registration.
    /// </summary>
    protected RegistrationSupport Registration { get; init; }

    /// <summary>
    /// Gets the sub agent key.
    /// </summary>
    protected virtual string SubAgentKey
    {
        get
        {
#pragma warning disable CA1416 // Necessary because we're only compiling for win-x64, but VS doesn't know that at the moment
            if (!OperatingSystem.IsWindows())
            {
                throw new NotSupportedException();
            }

            return AgentInstance.Current.RegKeyAppProduct.Name;
#pragma warning restore CA1416 // Validate platform compatibility
        }
    }

    /// <summary>
    /// Called by the subagent derivation to begin execution of DM processes.
    /// </summary>
    protected virtual void OnStart()
    {
    }

    /// <summary>
    /// Called by the subagent derivation stop DM processes.
    /// </summary>
    protected virtual void OnStop()
    {
        // Only the registration watcher is disposed. _tokenSource is not cancelled, so the cleanup
        // loop keeps running.
        _watchDispose?.Dispose();
    }

    /// <inheritdoc/>
    public async Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken cancellationToken)
    {
        ThrowIfStreamingNotImplemented();

        // Linking with _tokenSource means cancelling the manager's lifetime token also ends waits
        // started by callers.
        using var linkedTokenSource = LinkToken(cancellationToken);
        // Every public call first waits until initialization has been signalled, so none of them
        // touches the data store before it is ready.
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Streaming.SubscribeToDatatypeAsync(clientAppId, datatypeId, itemId, observer, linkedTokenSource.Token);
    }

    /// <summary>
    /// Stream data asynchronously to all subscribers of a given datatype.  This method may raise an exception if there is no subscriber for the datatype identifier.
    /// </summary>
    /// <param name="datatypeId">The streamed datatype identifier.</param>
    /// <param name="data">The list of streamed collections across all items for a given datatype.</param>
    /// <param name="ct">The cancellation token to cancel asynchronous operation(s).</param>
    /// <returns>Task object for asynchronous operation.</returns>
    protected async Task StreamDataAsync(DatatypeId datatypeId, IEnumerable<(ItemId itemId, IEnumerable<IDatatypeItem> datatypeItemCollection)> data, CancellationToken ct)
    {
        ThrowIfStreamingNotImplemented();

        using var linkedTokenSource = LinkToken(ct);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        await Streaming.StreamDataAsync(datatypeId, data, linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public async Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();

        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Registration.SaveClientRegistrationAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public async Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();

        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Registration.IsClientRegisteredAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public async Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();

        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Registration.RemoveClientRegistrationAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public async ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();

        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Registration.GetKnownApplicationsAsync(linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public async Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();

        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Registration.GetClientApplicationNameAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public async Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();

        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);

        return await Registration.GetRegisteredAppsAsync(linkedTokenSource.Token);
    }

    /// <inheritdoc/>
    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    /// <inheritdoc/>
    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() => await _notificationSupport.GetCurrentInitializationStateAsync();

    /// <summary>
    /// Creates a linked cancellation token source by linking _tokenSource and the passed in token.
    /// </summary>
    /// <param name="ct">Cancellation token to merge with agent's _tokenSource.</param>
    /// <returns>The combined CancellationToken source, interchangeable with CancellationToken.</returns>
    protected CancellationTokenSource LinkToken(CancellationToken ct)
        => CancellationTokenSource.CreateLinkedTokenSource(_tokenSource.Token, ct);

    /// <summary>
    /// Parses the timestamp and time zone offset columns from the provided data row into a <see cref="DateTimeOffset"/> value.
    /// </summary>
    /// <param name="row">Data row containing Timestamp and TimeZoneOffset columns.</param>
    /// <param name="ct">A cancellation token to cancel all asynchronous calls across multiple classes.</param>
    /// <returns>Returns the value from the datetime column with its offset applied.</returns>
    protected async Task<DateTimeOffset> GetTimestampWithOffsetAsync(DataRow row, CancellationToken ct)
        => await GetTimestampWithOffsetAsync(row.Table.TableName, row.Field<string>("Timestamp")!, row.Field<string>("TimeZoneOffset")!, ct);

    /// <summary>
    /// Expects the timestamp and time zone offset as strings, parsing them into a <see cref="DateTimeOffset"/>.
    /// </summary>
    /// <param name="tableName">The table name the timestamp and offset came from.</param>
    /// <param name="timestampColumnValue">Timestamp string value from the data store.</param>
    /// <param name="timeZoneOffsetColumnValue">Time zone offset string from the data store.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>Returns the value from the datetime column with its offset applied.</returns>
    protected async Task<DateTimeOffset> GetTimestampWithOffsetAsync(string tableName, string timestampColumnValue, string timeZoneOffsetColumnValue, CancellationToken ct)
    {
        // Parsing is delegated to the data store, which must already be set; before initialization
        // _dataStore is null.
        var timestamp = await _dataStore.ParseDateTimeDbFormatAsync(timestampColumnValue, ct);
        if (TimeSpan.TryParse(timeZoneOffsetColumnValue, out var offsetTimestamp))
        {
            // ToOffset keeps the same instant and changes only the displayed offset. For example,
            // 12:00 +00:00 with "02:00" becomes 14:00 +02:00.
            return timestamp.ToOffset(offsetTimestamp);
        }

        var errorMessage = $"Cannot parse the Time Zone Offset column in the {tableName} table. Value is \"{timeZoneOffsetColumnValue ?? string.Empty}\"";
        _log.Error(errorMessage);

        // We only want to throw for the Diagnostic table time zone field parsing errors and send back error details to the client
        // In case of other tables, we want to continue without throwing (which changes the return timestamp to local time instead of local time adjusted with offset value)
        if (!string.IsNullOrWhiteSpace(timeZoneOffsetColumnValue))
        {
            throw new DtpException(errorMessage);
        }

        // If TimeZoneOffset is NULL or empty string, the timestamp in the data capture is already local.
        return timestamp;
    }

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="dbType">Data type to insert into the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync("Type", 2, DbType.Int32);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, object value, DbType dbType, CancellationToken ct) => await _dataStore.CreateParameterAsync(name, value, dbType, ct);

    /// <summary>
    /// Returns a new db parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <example>
    /// await base.CreateParameterAsync("Type", 2);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, string value, CancellationToken ct) => await _dataStore.CreateParameterAsync(name, value, DbType.String, ct);

    /// <summary>
    /// Returns a new db parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <example>
    /// await base.CreateParameterAsync("Type", 2);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, DateTimeOffset value, CancellationToken ct) => await _dataStore.CreateParameterAsync(name, value, DbType.DateTimeOffset, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync("Type", 2);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, TimeSpan value, CancellationToken ct) => await _dataStore.CreateParameterAsync(name, value, DbType.Time, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync("Guid", Guid.NewGuid());
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, Guid value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync("Version", new Version(1, 2, 0, 0));
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, Version value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.String, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, byte[] value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Binary, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, AlertId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, AnalysisId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, ClientAppId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CollectionId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CollectionRequestId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CommodityEventSubscriptionId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CommodityInterfaceId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CustomAlertRequestId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, DatatypeId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, DatatypeSubscriptionId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, ItemId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.String, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, ProfileId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, SecureFileId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Returns a new parameter created on the query constructed in the data store implementation. Allows you to add the parameter to the data store for future queries.
    /// </summary>
    /// <param name="name">Name of the parameter. Must be unique from all lookup fields in the query and complied by the data store.</param>
    /// <param name="value">Value of the parameter.</param>
    /// <param name="ct">The cancellation token to cancel all asynchronous calls.</param>
    /// <returns>db type compatible object to be put in the query constructed in the data store implementation.</returns>
    /// <exception cref="ArgumentException">If an invalid column name is specified, type or type length is invalid.</exception>
    /// <example>
    /// await base.CreateParameterAsync(..);
    /// </example>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, TransmissionId value, CancellationToken ct)
        => await CreateParameterAsync(name, value, DbType.Guid, ct);

    /// <summary>
    /// Adds the known apps specified to the data manager (Used for command applications).
    /// </summary>
    /// <param name="knownApps">The client applications to add.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <exception cref="ArgumentException">When the application data is invalid.</exception>
    protected async Task AddKnownAppsAsync(IEnumerable<ClientApplication> knownApps, CancellationToken ct)
    {
        // Unlike the public calls, this does not wait for initialization, and it needs
        // registration support; when Registration is null it fails.
        using var linkedTokenSource = LinkToken(ct);
        await Registration.AddKnownAppsAsync(knownApps, linkedTokenSource.Token);
    }

    /// <summary>
    /// Perform periodic cleanup on the dataManager. Warning: Exceptions are trapped.
    /// </summary>
    /// <param name="ct">Cancellation token to cancel all asynchronous calls across multiple classes. Is available anywhere in the application.</param>
    /// <returns>Task to represent the asynchronous operation.</returns>
    protected abstract Task PeriodicCleanupAsync(CancellationToken ct);

    /// <summary>
    /// Obtains the data store which should have been initialized by now.
    /// </summary>
    /// <param name="support">The data store instance which has been initialized</param>
    private void OnDataStoreInitialized(IDataStorePlugin support)
    {
        try
        {
            _log.Trace("Received OnDataStoreInitialized event");

            _dataStore = support;

            if (Registration != null)
            {
                Registration.DataStore = _dataStore;
                // The tables must exist before the registration check runs, because
                // CheckRegistrationAsync can read and update registration rows. Both calls block
                // this event callback until they finish or the token is cancelled.
                try
                {
                    Registration.CreateRegistrationTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                }
                catch (Exception ex)
                {
                    _log.Error("An exception occurred while creating the registration tables").Debug(ex);
                }

                // CheckRegistrationAsync sets _registrationKeyChecked in its finally block, so the
                // registration condition below is met even when the check fails; its failure is
                // logged here so the initialization signal still goes ahead.
                try
                {
                    CheckRegistrationAsync().Wait(_tokenSource.Token);
                }
                catch (Exception ex)
                {
                    _log.Error("An exception occurred while checking the subagent registration").Debug(ex);
                }

                try
                {
                    // A failure to set up the watcher is logged and kept inside this block, so
                    // cleanup scheduling and the initialization signal still go ahead.
                    WatchSubAgentRegistration();
                }
                catch (Exception ex)
                {
                    _log.Error("An exception occurred while setting up the watcher for subagent registration").Debug(ex);
                }
            }

            // This event can fire more than once, for example if the data store initializes again.
            // The null check means only the first call starts the cleanup loop.
            if (_scheduledCleanup == null)
            {
                _scheduledCleanup = PerformPeriodicCleanupAsync();
            }

            // The signal is sent only when both conditions hold: the data store is set, and the
            // registration key has been checked or registration is not supported. Until then every
            // public call waits in WaitForStartAsync.
            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation from the blocking Wait calls, is logged and
            // swallowed. In that case initialization may never be signalled and callers keep
            // waiting.
            _log.Error("An exception occurred while finding the DataStore").Debug(ex);
        }
    }

    private void ThrowIfRegistrationNotImplemented()
    {
        if (Registration is null)
        {
            throw new NotImplementedException();
        }
    }

    private void ThrowIfStreamingNotImplemented()
    {
        if (Streaming is null)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Represents a configured subscription.
    /// </summary>
    /// <param name="DatatypeId">The datatype identifier.</param>
    /// <param name="ItemId">The item identifier.</param>
    protected record SubscriptionsKey(DatatypeId DatatypeId, ItemId ItemId);

    /// <summary>
    /// Support interface and implementation.
    /// </summary>
    protected class StreamingSupport : DebugExProperty, IStreamingSupport
    {
        private readonly IDtpLog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamingSupport" /> class.
        /// </summary>
        /// <param name="log">The base log object to inherit.</param>
        public StreamingSupport(IDtpLog log)
            : base(log)
        {
            _log = log;
            Subscriptions = [];
            SubscriptionsAccess = new(_log);
        }

        /// <summary>
        /// Gets or sets the subscriptions to datatype/item.
        /// </summary>
        public AsyncSpinLock SubscriptionsAccess { get; private init; }

        /// <summary>
        /// Gets or sets the subscriptions to datatype/item.
        /// </summary>
        public Dictionary<SubscriptionsKey, Dictionary<ClientAppId, IObserver<DatatypeStreamingArg>>> Subscriptions { get; private init; }

        /// <summary>
        /// Subscribes to a specific datatype/item.
        /// </summary>
        /// <param name="clientAppId">The client application identifier</param>
        /// <param name="datatypeId">The datatype being subscribed.</param>
        /// <param name="itemId">The item identifier that is being subscribed for a datatype</param>
        /// <param name="observer">The observer to send the streaming datatype events to.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>An awaitable task that when completed returns an IDisposable object.</returns>
        /// <exception cref="DuplicateSubscriptionException"></exception>
        public async Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken cancellationToken)
        {
            using var _ = await SubscriptionsAccess.SpinAsync(TimeSpan.FromSeconds(30), cancellationToken);

            SubscriptionsKey subscriptionKey = new(datatypeId, itemId);
            // TryAdd keeps an existing inner dictionary, so a second client can subscribe to the
            // same key.
            Subscriptions.TryAdd(subscriptionKey, []);
            // The same client subscribing twice to one datatype and item is rejected.
            if (!Subscriptions[subscriptionKey].TryAdd(clientAppId, observer))
            {
                throw new DuplicateSubscriptionException(subscriptionKey.ToString());
            }

            _log.Verbose($"Added client subscription for datatype {datatypeId} with {(itemId.IsAll ? "all items" : $"item {itemId}")}.");

            return new MarshalableDisposable(() =>
            {
                // This runs synchronously when disposed; the subscribe-time token may be cancelled
                // by then, so the lock is taken without it.
                using var l = SubscriptionsAccess.Spin(TimeSpan.FromSeconds(30), CancellationToken.None);
                SubscriptionsKey subscriptionsKey = new(datatypeId, itemId);
                // Only this client is removed; other clients subscribed to that datatype and item
                // stay. A second dispose throws NotSubscribedException.
                if (!Subscriptions.TryGetValue(subscriptionsKey, out var clients) || !clients.Remove(clientAppId))
                {
                    throw new NotSubscribedException(subscriptionsKey.ToString());
                }
            });
        }

        /// <summary>
        /// Stream data asynchronously to all subscribers of a given datatype.  This method may raise an exception if there is no subscriber for the datatype identifier.
        /// </summary>
        /// <param name="datatypeId">The streamed datatype identifier.</param>
        /// <param name="itemIdAndDatatypeItemCollection">The list of streamed collections across all items for a given datatype.</param>
        /// <param name="ct">The cancellation token to cancel asynchronous operation(s).</param>
        /// <returns>Task object for asynchronous operation.</returns>
        public async Task StreamDataAsync(DatatypeId datatypeId, IEnumerable<(ItemId itemId, IEnumerable<IDatatypeItem> datatypeItemCollection)> itemIdAndDatatypeItemCollection, CancellationToken ct)
        {
            // An empty input returns early, so the SelectMany aggregate is never sent to
            // ItemId.All subscribers when there is nothing to send.
            if (!itemIdAndDatatypeItemCollection.Any())
            {
                return;
            }

            // Subscribers to ItemId.All receive every item flattened into one argument first;
            // after that, each item's own subscribers receive their own collection. An
            // item-specific subscriber that also holds an All subscription gets the data twice.
            await StreamDataToAllClients(datatypeId, ItemId.All, itemIdAndDatatypeItemCollection.SelectMany(o => o.datatypeItemCollection), ct);

            foreach ((ItemId id, IEnumerable<IDatatypeItem> collection) in itemIdAndDatatypeItemCollection)
            {
                await StreamDataToAllClients(datatypeId, id, collection, ct);
            }
        }

        /// <summary>
        /// Stream data to all subscribed clients of a given datatype.
        /// </summary>
        /// <param name="datatypeId">Datatype ID to stream.</param>
        /// <param name="itemId">Item ID the data belongs to.</param>
        /// <param name="items">Items to stream.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>A task that completes when all subscribers of a datatype receive data.</returns>
        private async Task StreamDataToAllClients(DatatypeId datatypeId, ItemId itemId, IEnumerable<IDatatypeItem> items, CancellationToken ct)
        {
            // Subscriptions is read under SubscriptionsAccess and copied before streaming.
            List<KeyValuePair<ClientAppId, IObserver<DatatypeStreamingArg>>> observerList;
            using (await SubscriptionsAccess.SpinAsync(TimeSpan.FromSeconds(30), ct))
            {
                if (!Subscriptions.TryGetValue(new(datatypeId, itemId), out var observers))
                {
                    return;
                }

                observerList = observers.ToList();
            }

            var tasks = new List<Task>();
            var streamingArg = new DatatypeStreamingArg(datatypeId, itemId, items);
            foreach ((ClientAppId client, IObserver<DatatypeStreamingArg> observer) in observerList)
            {
                // Observers are called in parallel and each failure is logged on its own, so one
                // failing observer does not block the others. A token cancelled before a task
                // starts makes WhenAll throw.
                tasks.Add(Task.Run(() =>
                {
                    try
                    {
                        observer.OnNext(streamingArg);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, $"Failed to stream one or more {datatypeId}'s items to client {client}");
                    }
                }, ct));
            }

            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Registration support interface and implementation.
    /// </summary>
    protected class RegistrationSupport : DebugExProperty, IRegistrationSupport
    {
        private IDataStorePlugin _dataStorePlugin = default!;
        private RegisteredObject _clientApps = default!;

        private readonly IDtpLog _log;

        /// <summary>
        /// Guards replacing the data store plugin.
        /// </summary>
        private readonly object _dataStorePluginAccess = new object();
        private readonly string _subagentName;

        /// <summary>
        /// Our ability to handle condition signals safely.
        /// </summary>
        private readonly CancellationTokenSource _pluginConditionCancellation = new();

        /// <summary>
        /// Prevents concurrent access to our critical operations.
        /// </summary>
        private AsyncSpinLock _asyncSpinLock = new();

        /// <summary>
        /// Helps with telling us if we need to recreate registration tables.
        /// </summary>
        private bool didLoseDataManagerConnection = false;

        /// <summary>
        /// Dtp Data is expected to set to this property.
        /// </summary>
        public IDataStorePlugin DataStore
        {
            // should be private but need to expose for Techhub files
            get
            {
                return _dataStorePlugin;
            }

            set
            {
                lock (_dataStorePluginAccess)
                {
                    // The handler is detached from the old plugin first, so replacing the data
                    // store never leaves two plugins feeding condition changes into this object.
                    if (_dataStorePlugin is IFrameworkPluginConditionNotification oldConditionNotifier)
                    {
                        oldConditionNotifier.PluginConditionChangeHandler -= OnDataManagerPluginConditionChange;
                    }

                    _dataStorePlugin = value;

                    if (_dataStorePlugin is IFrameworkPluginConditionNotification conditionNotifier)
                    {
                        // handle the first condition signal right away (to ensure dbTables are prepared) before we register
                        ProcessDataStorePluginConditionAsync().GetAwaiter().GetResult();

                        conditionNotifier.PluginConditionChangeHandler += OnDataManagerPluginConditionChange;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationSupport" /> class.
        /// </summary>
        /// <param name="log">The Dtp log instance.</param>
        /// <param name="subagentName">The sub agent name.</param>
        public RegistrationSupport(IDtpLog log, string subagentName)
            : base(log)
        {
            _log = log;
            _subagentName = subagentName;
        }

        /// <summary>
        /// Create registration tables in the data store.
        /// </summary>
        /// <param name="ct">The cancellation token to cancel asynchronous operations.</param>
        /// <returns>An awaitable task.</returns>
        public async Task CreateRegistrationTablesAsync(CancellationToken ct)
        {
            // The version is passed together with RecreateIfNecessary, so raising it lets the data
            // store recreate the table when its layout changes.
            VersionInfo version = new VersionInfo(0, 0, 0, 2);
            CreationDisposition dispo = CreationDisposition.RecreateIfNecessary;

            _log.Trace("Creating client request handler tables");

            ColumnInfo[] columns = [
                new ColumnInfo("ClientAppId", typeof(Guid), ColumnConstraint.PrimaryKey),
                new ColumnInfo("ClientAppName", typeof(string), ColumnConstraint.Unique),
                new ColumnInfo("RegistrationState", typeof(int), ColumnConstraint.NotNull)];

            // The table name is the subagent name plus "Registrations", which gives each subagent
            // its own table.
            _clientApps = await DataStore.CreateTableReferenceAsync(_subagentName + "Registrations", version, columns, dispo, ct);
            _log.Trace("Created registration table");
        }

        /// <summary>
        /// Returns the application name of a client app id.
        /// </summary>
        /// <param name="clientAppId">The client app id to search for.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The application name of the client app id or otherwise throws an exception.</returns>
        /// <exception cref="ArgumentException">When the client app id does not exist in the known apps.</exception>
        public async Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            var knownClients = await GetKnownApplicationsAsync(cancellationToken);
            var client = knownClients.FirstOrDefault(x => x.Id == clientAppId);
            // FirstOrDefault on a tuple yields (default, null) when nothing matches, so a null
            // Name means the app was not found.
            return client.Name ?? throw new ArgumentException("app ID not found", nameof(clientAppId));
        }

        /// <summary>
        /// Get known applications.
        /// </summary>
        /// <param name="ct">The cancellation token to cancel asynchronous operations.</param>
        /// <returns>List of client applications.</returns>
        public async ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken ct)
        {
            _log.Trace("GetKnownApplicationsAsync: Restoring known applications...");
            return (await LoadKnownAppsAsync(ct))
                .Select(x => (x.item.Id, x.item.Name))
                .ToList();
        }

        /// <summary>
        /// Get registered applications from the datastore.
        /// </summary>
        /// <param name="ct">The cancellation token to cancel asynchronous operations.</param>
        /// <returns>List of registered applications.</returns>
        public async Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken ct)
        {
            _log.Trace("GetRegisteredAppsAsync: Loading registered apps...");
            return (await LoadKnownAppsAsync(ct))
                .Where(x => x.state is RegistrationState.Registered)
                .Select(x => x.item.Id)
                .ToList();
        }

        /// <summary>
        /// Determines if the specified client is registered already.
        /// </summary>
        /// <param name="clientAppId">Client ID to search for in the data store.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A value indicating if the client is registered.</returns>
        public async Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            _log.Trace($"{nameof(IsClientRegisteredAsync)}: Checking if clientAppId: {clientAppId} is already registered");

            var paramClientAppId = await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken);
            // Only the first matching row is checked. ClientAppId is the primary key, so there is
            // at most one.
            var rows = (await DataStore.ReadRecordByReferenceAsync(ClientApps(), [(paramClientAppId, "=")], null, cancellationToken)).Tables[0].Rows;
            var result = rows.Count > 0
                && rows[0].GetIntegerField("RegistrationState") is (int)RegistrationState.Registered;

            _log.Debug($"ClientAppId {clientAppId} is {(result ? "already" : "not")} registered.");

            return result;
        }

        /// <summary>
        /// Removing registration status for the given clientAppId.
        /// </summary>
        /// <param name="clientAppId">Client ID to remove registration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A value indicating the removal status.</returns>
        public async Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            // Removal requires a registered client. This first check and the update below are not
            // atomic, so a concurrent change can slip in between them.
            if (!await IsClientRegisteredAsync(clientAppId, cancellationToken))
            {
                throw new ClientNotRegisteredException(clientAppId);
            }

            _log.Trace($"{nameof(RemoveClientRegistrationAsync)}: Unregistering clientAppId: {clientAppId}");

            var paramClientAppId = await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken);
            // Deregistering sets the state back to KnownApp and keeps the row, so the app stays
            // known and can register again.
            var paramRegistrationState = await DataStore.CreateParameterAsync("RegistrationState", (int)RegistrationState.KnownApp, DbType.Int64, cancellationToken);

            // Exactly one updated row counts as success. Any other count is logged and returns
            // false.
            if (await DataStore.UpdateRecordByReferenceAsync(ClientApps(), paramClientAppId, [paramRegistrationState], cancellationToken) is 1)
            {
                _log.Debug($"ClientAppId {clientAppId} is unregistered");
                return true;
            }

            _log.Error($"Failed to unregister ClientAppId {clientAppId}");

            return false;
        }

        /// <summary>
        /// Allow clients to save registration into the Data store.
        /// </summary>
        /// <param name="clientAppId">Client ID to save registration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True or false for the save attempt.</returns>
        public async Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            if (await IsClientRegisteredAsync(clientAppId, cancellationToken))
            {
                throw new ClientAlreadyRegisteredException(clientAppId);
            }

            _log.Trace($"{nameof(SaveClientRegistrationAsync)}: Saving registration for clientAppId: {clientAppId}");

            // Two parameter objects with the same value are created, one for the WHERE lookup and
            // one for the update key, so no parameter instance is shared between the two commands.
            var paramClientAppIdInWhere = await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken);
            var paramClientAppId = await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken);

            var dt = (await DataStore.ReadRecordByReferenceAsync(ClientApps(), [(paramClientAppIdInWhere, "=")], null, cancellationToken)).Tables[0];
            // Only apps already saved through AddKnownAppsAsync can register. An unknown ID throws
            // instead of creating a row.
            if (dt?.Rows == null || dt.Rows.Count == 0 || dt.Rows[0] == null)
            {
                throw new ArgumentException($"App {clientAppId} is unknown!");
            }

            var paramRegistrationState = await DataStore.CreateParameterAsync("RegistrationState", (int)RegistrationState.Registered, DbType.Int64, cancellationToken);

            return await DataStore.UpdateRecordByReferenceAsync(ClientApps(), paramClientAppId, [paramRegistrationState], cancellationToken) is 1;
        }

        /// <summary>
        /// Adds the known apps specified to the data manager (Used for command applications). Duplicate apps are ignored.
        /// </summary>
        /// <param name="knownApps">The client applications to add.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <exception cref="ArgumentException">When the application data is invalid.</exception>
        public async Task AddKnownAppsAsync(IEnumerable<ClientApplication> knownApps, CancellationToken ct)
        {
            foreach (ClientApplication app in knownApps)
            {
                app.Validate();

                // Don't overwrite existing entries
                var savedApps = await GetKnownApplicationsAsync(ct);
                // A match on either the ID or the name skips the app. A new ID with an existing
                // name is silently ignored; this also keeps clear of the Unique constraint on
                // ClientAppName.
                var (Id, Name) = savedApps.FirstOrDefault(x => x.Id == app.Id || x.Name == app.Name);
                if (Id is not null && Name is not null)
                {
                    continue;
                }

                await SaveKnownAppAsync(app, ct);
            }
        }

        /// <summary>
        /// Save a known application to the data store.
        /// </summary>
        /// <param name="clientApplication">The client application to save.</param>
        /// <param name="ct">The cancellation token.</param>
        private async Task SaveKnownAppAsync(ClientApplication clientApplication, CancellationToken ct)
        {
            _log.Trace("Saving known application " + clientApplication.Name);

            var paramClientAppId = await DataStore.CreateParameterAsync("ClientAppId", clientApplication.Id, DbType.Guid, ct);
            var paramClientAppName = await DataStore.CreateParameterAsync("ClientAppName", clientApplication.Name, DbType.String, ct);
            var paramRegistrationState = await DataStore.CreateParameterAsync("RegistrationState", (int)RegistrationState.KnownApp, DbType.Int64, ct);

            // A row count other than 1 is treated as a failure.
            if (await DataStore.CreateRecordByReferenceAsync(ClientApps(), [paramClientAppId, paramClientAppName, paramRegistrationState], ct) is not 1)
            {
                throw new DtpException("An error occurred storing an application to the database");
            }

            _log.Debug("Client app " + clientApplication.Name + " is stored");
        }

        /// <summary>
        /// Load known apps.
        /// </summary>
        /// <param name="ct">The cancellation token to cancel asynchronous operations.</param>
        /// <returns>List of client applications.</returns>
        private async Task<IEnumerable<(ClientApplication item, RegistrationState state)>> LoadKnownAppsAsync(CancellationToken ct)
        {
            _log.Trace("LoadKnownAppsAsync: Retrieving known apps...");

            var dt = (await DataStore.ReadRecordByReferenceAsync(ClientApps(), null, null, ct)).Tables[0];
            // No table or no rows gives an empty result rather than an exception.
            if (dt?.Rows == null || dt.Rows.Count == 0 || dt.Rows[0] == null)
            {
                return [];
            }

            List<(ClientApplication item, RegistrationState state)> profiles = new(dt.Rows.Count);
            foreach (DataRow row in dt.Rows)
            {
                try
                {
                    ClientApplication item = new ClientApplication(
                        new ClientAppId(row.Field<string>("ClientAppId")!),
                        row.Field<string>("ClientAppName")!);

                    // A row with a missing or non-integer state may throw something other than
                    // ArgumentException, which is not caught by this loop.
                    var registrationState = (RegistrationState)row.GetIntegerField("RegistrationState");

                    profiles.Add((item, registrationState));

                    _log.Trace($"{nameof(LoadKnownAppsAsync)}: ConfigProfile details:\n {JsonConvert.SerializeObject(item, Formatting.Indented)}, State = {registrationState}");
                    // Cancellation is checked after each row is added, so a cancelled load throws
                    // rather than returning a partial list.
                    ct.ThrowIfCancellationRequested();
                }
                catch (ArgumentException e)
                {
                    // ConfigurationProfile uses required parameters.
                    // If data store has bad data due to version issues, this will throw.
                    _log.Error("Failed to create ConfigurationProfile.").Debug(e);
                }
            }

            return profiles;
        }

        /// <summary>
        /// Convert the registered object to the ClientApps property.
        /// </summary>
        /// <returns>A table object representing the KnownApps.</returns>
        private RegisteredObject ClientApps()
        {
            // This throws if CreateRegistrationTablesAsync has not run yet.
            return _clientApps ?? throw new NullReferenceException(nameof(_clientApps));
        }

        /// <summary>
        /// Handles a change in the data store plugin's condition.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnDataManagerPluginConditionChange(object? sender, EventArgs e)
        {
            // Fire-and-forget: exceptions from the processing task are not observed here.
            _ = ProcessDataStorePluginConditionAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Respond to change in data manager's condition.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        private async Task ProcessDataStorePluginConditionAsync()
        {
            CancellationToken cancellationToken = _pluginConditionCancellation.Token;

            // The condition is read before taking the spin lock, so two rapid condition changes
            // can each read a state and then apply their results in whichever order they get the
            // lock.
            var dataManagerPluginCondition = await (_dataStorePlugin as IFrameworkPluginConditionNotification)?.CurrentConditionAsync()!;
            using var _ = await _asyncSpinLock.SpinAsync(TimeSpan.FromSeconds(30), cancellationToken).ConfigureAwait(false);

            if (dataManagerPluginCondition is PluginConditions.PluginErrorCondition)
            {
                _log?.Info($"{nameof(ProcessDataStorePluginConditionAsync)} - Plugin is in an error condition");

                // An error condition only sets a flag. The tables are recreated later, when a
                // running condition follows, so a running signal with no earlier error does
                // nothing.
                didLoseDataManagerConnection = true;
                return;
            }

            if (dataManagerPluginCondition is PluginConditions.PluginRunningCondition)
            {
                _log?.Info($"{nameof(ProcessDataStorePluginConditionAsync)} - Plugin is in a running condition");

                if (didLoseDataManagerConnection)
                {
                    // The flag is cleared only after the tables are created. If creation throws,
                    // the flag stays set and the next running signal tries again.
                    await CreateRegistrationTablesAsync(cancellationToken).ConfigureAwait(false);
                    didLoseDataManagerConnection = false;
                }
            }
        }
    }

    /// <summary>
    /// Check if subagent is registered in the data store.
    /// </summary>
    /// <returns>An awaitable task.</returns>
    /// <exception cref="InvalidOperationException">Throws an exception when the data manager does not support registration.</exception>
    private async Task CheckRegistrationAsync()
    {
        if (string.IsNullOrWhiteSpace(_registrationKey))
        {
            throw new InvalidOperationException("Cannot check registration on a Data Manager that does not support registration");
        }

        try
        {
            // On first use the key is only created, and there are no pending values to process
            // yet.
            if (!_configurationManager.ExistsKey(_registrationKey))
            {
                _configurationManager.CreateKey(_registrationKey);
                return;
            }

            // Get the value names and process them, skipping values without data
            var valueNames = _configurationManager.GetValueNames(_registrationKey);

            foreach (var valueName in valueNames)
            {
                try
                {
                    var valueData = _configurationManager.GetValue(_registrationKey, valueName, null);
                    if (valueData is null)
                    {
                        continue;
                    }

                    await UpdateRegistrationAsync(valueName, (string)valueData);
                }
                catch (Exception ex)
                {
                    // Each value is handled on its own, so one bad value does not stop the rest
                    // from being processed.
                    _log.Error($"{nameof(CheckRegistrationAsync)} on {_registrationKey}:{valueName} failed").Debug(ex);
                }
            }
        }
        finally
        {
            // This is in finally, so the key counts as checked even after a throw; otherwise
            // initialization would wait forever.
            _registrationKeyChecked = true;
        }
    }

    /// <summary>
    /// Updating the registered clients through values in the registry.
    /// </summary>
    /// <param name="valueName">The value name representing the client app it.</param>
    /// <param name="valueData">The value data representing the action to take.</param>
    /// <returns>An awaitable task.</returns>
    private async Task UpdateRegistrationAsync(string valueName, string valueData)
    {
        // Only the exact, case-sensitive data "Deregister" triggers an action. Any other value is
        // left in the store untouched.
        if (!string.Equals(valueData, "Deregister"))
        {
            _log.Debug($"ClientAppId: {valueName} does not have Deregister as Data");
            return;
        }

        try
        {
            var clientAppId = new ClientAppId(valueName);

            if (await Registration.IsClientRegisteredAsync(clientAppId, CancellationToken.None))
            {
                await Registration.RemoveClientRegistrationAsync(clientAppId, CancellationToken.None);
            }

            // The value is deleted even when the client was not registered, so one Deregister
            // request is used up just once. If the ClientAppId parse or the removal throws, the
            // value stays and is tried again at the next check.
            _configurationManager.DeleteValue(_registrationKey, valueName);
        }
        catch (Exception ex)
        {
            _log.Error($"{nameof(UpdateRegistrationAsync)} on {_registrationKey}:{valueName} failed").Debug(ex);
        }
    }

    /// <summary>
    /// Watches for registration changes on the subagent registry key by updating clients accordingly.
    /// </summary>
    private void WatchSubAgentRegistration()
    {
        _watchDispose = _configurationManager.Watch(_registrationKey, null,
            (keyName, valueName, newValue) =>
            {
                if (newValue is null)
                {
                    return;
                }

                // The watch callback is synchronous, so the update is blocked on here;
                // UpdateRegistrationAsync logs its own failures, so an error in one value does not
                // stop the watcher. Values whose new data is null are ignored.
                UpdateRegistrationAsync(valueName!, (string)newValue).Wait();
            });
    }

    /// <summary>
    /// Kicks off the timer for periodic cleanup and provides logging if there was an issue with PeriodicCleanupAsync.
    /// </summary>
    private async Task PerformPeriodicCleanupAsync()
    {
        // Cleanup waits for initialization, so PeriodicCleanupAsync always runs with _dataStore
        // set.
        await _notificationSupport.WaitForStartAsync(_tokenSource.Token);
        while (!_tokenSource.IsCancellationRequested)
        {
            _log.Trace("Starting PerformPeriodicCleanupAsync...");
            try
            {
                // Exceptions are logged and the loop carries on, so one failed cleanup does not
                // stop later runs.
                await PeriodicCleanupAsync(_tokenSource.Token);
            }
            catch (Exception ex)
            {
                _log.Error("PerformPeriodicCleanupAsync failed").Debug(ex);
            }

            // Cleanup runs straight away and then every _cleanupInterval, which is three days.
            // When the token is cancelled, Task.Delay throws and ends the loop; that exception is
            // not caught here.
            await Task.Delay(_cleanupInterval, _tokenSource.Token);
        }
    }
}
