using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Scheduler.Interfaces;
using Torritix.RENLABEX.Orchestration.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Transmission;
using System.Collections.Concurrent;

namespace Torritix.RENLABEX.Orchestration;

/// <summary>
/// Define the general orchestrator interfaces (extended interfaces)
/// </summary>
public partial class Executor
{
    #region [Analytics API]

    /// <summary>
    ///     Run custom analysis function.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeIdWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="fromTime">The timestamp from which the analysis should start.</param>
    /// <param name="toTime">The timestamp up to which the analysis should end.</param>
    /// <param name="parameter">Custom analysis function input parameter, generic type depend on this datatype <see cref="IAlertParameters"/>.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    /// <returns>An instance of IEnumerable that defines a  function </returns>
    /// <exception cref="ExecutorNotInitializedException"></exception>
    public Task<IEnumerable<AlertDatatypeWithItem>> RunCustomAlertAsync(
        ClientAppId clientAppId,
        IEnumerable<(DatatypeId datatypeId, ItemId itemId)> datatypeIdWithItemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        IAlertParameters parameter,
        CancellationToken ct)
    {
        // A null executor gives a null task, so the call throws at once rather than returning a
        // faulted task.
        var task = _analyticsExecutor?.RunCustomAlertAsync(clientAppId, datatypeIdWithItemId, fromTime, toTime, parameter, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RunCustomAlertAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }


    /// <summary>
    ///     Run per Datatype default alerts for a time range
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeIdWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="date">Date to obtain the data.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    /// <returns>An instance of IEnumerable that defines a  function </returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IEnumerable<AlertDatatypeWithItem>> RunDefaultDailyAlertAsync(
    ClientAppId clientAppId,
    IEnumerable<(DatatypeId datatypeId, ItemId itemId)> datatypeIdWithItemId,
    DateOnly date,
    CancellationToken ct)
    {
        // Same null-executor rule as the other analytics wrappers.
        var task = _analyticsExecutor?.RunDefaultDailyAlertAsync(clientAppId, datatypeIdWithItemId, date, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RunDefaultDailyAlertAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    ///     Retrieve historical alert data values previously defined by a specific client
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeIdWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="fromTime">The timestamp from which the data retrieval should start.</param>
    /// <param name="toTime">The timestamp up to which the data retrieval should end.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of IEnumerable that defines a alert function </returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IEnumerable<AlertDatatypeWithItem>> RetrieveHistoricalClientAlertDataAsync(
    ClientAppId clientAppId,
    IEnumerable<(DatatypeId datatypeId, ItemId itemId)> datatypeIdWithItemId,
    DateTimeOffset fromTime,
    DateTimeOffset toTime,
    CancellationToken ct)
    {
        // Scoped to the client id given, unlike RetrieveHistoricalAlertDataAsync.
        var task = _analyticsExecutor?.RetrieveHistoricalClientAlertDataAsync(clientAppId, datatypeIdWithItemId, fromTime, toTime, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RetrieveHistoricalClientAlertDataAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    ///     Retrieve historical alert data values previously defined
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeIdWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="fromTime">The timestamp from which the data retrieval should start.</param>
    /// <param name="toTime">The timestamp up to which the data retrieval should end.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of IEnumerable that defines a alert function </returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IEnumerable<AlertDatatypeWithItem>> RetrieveHistoricalAlertDataAsync(
    ClientAppId clientAppId,
    IEnumerable<(DatatypeId datatypeId, ItemId itemId)> datatypeIdWithItemId,
    DateTimeOffset fromTime,
    DateTimeOffset toTime,
    CancellationToken ct)
    {
        // Same arguments as the client-scoped version; which data it returns is decided by the
        // analytics executor.
        var task = _analyticsExecutor?.RetrieveHistoricalAlertDataAsync(clientAppId, datatypeIdWithItemId, fromTime, toTime, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RetrieveHistoricalAlertDataAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }


    /// <summary>
    ///     Subscribe for Default Alerts.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeId">The datatype identifier to subscribe Alert</param>
    /// <param name="itemId">The item identifier to subscribe Alert</param>
    /// <param name="observer">An observer which is subscribed to an observable that provides alert event notifications.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of Task</returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task SubscribeForDefaultAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<IAlertDatatypeItem> observer, CancellationToken ct)
    {
        // Throws synchronously when analytics is not injected;
        // SetupRealtimeAlertTransmissionsAsync logs this through its general catch.
        var task = _analyticsExecutor?.SubscribeForDefaultAlertsAsync(clientAppId, datatypeId, itemId, observer, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(SubscribeForDefaultAlertsAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    ///     Unsubscribe from the listening alerts.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeId">The datatype identifier</param>
    /// <param name="itemId">The item identifier</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of Task</returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task UnsubscribeFromAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        // Also used to clear a duplicate subscription before a retry.
        var task = _analyticsExecutor?.UnsubscribeFromAlertsAsync(clientAppId, datatypeId, itemId, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(UnsubscribeFromAlertsAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    ///     Run per type Analysis function for a designated date
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="dataWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="date">Date to obtain the data.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of IEnumerable that defines a analysis function </returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception> 
    public Task<IEnumerable<AnalysisDatatypeWithItem>> RunDailyAnalysisAsync(
    ClientAppId clientAppId,
    IEnumerable<(DatatypeId datatypeId, ItemId itemId)> dataWithItemId,
    DateOnly date,
    CancellationToken ct)
    {
        // The date is a DateOnly; callers here pass the UTC day before the intended time.
        var task = _analyticsExecutor?.RunDailyAnalysisAsync(clientAppId, dataWithItemId, date, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RunDailyAnalysisAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    ///     Retrieve historical analysis data values previously defined by a specific client
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="dataWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="fromTime">The timestamp from which the data retrieval should start.</param>
    /// <param name="toTime">The timestamp up to which the data retrieval should end.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of IEnumerable that defines a analysis function </returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IEnumerable<AnalysisDatatypeWithItem>> RetrieveHistoricalClientAnalysisDataAsync(
    ClientAppId clientAppId,
    IEnumerable<(DatatypeId datatypeId, ItemId itemId)> dataWithItemId,
    DateTimeOffset fromTime,
    DateTimeOffset toTime,
    CancellationToken ct)
    {
        // MidnightTransmission passes the stored last-run time and now as the range.
        var task = _analyticsExecutor?.RetrieveHistoricalClientAnalysisDataAsync(clientAppId, dataWithItemId, fromTime, toTime, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RetrieveHistoricalClientAnalysisDataAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    ///     Retrieve historical analysis data values previously defined 
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="dataWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="fromTime">The timestamp from which the data retrieval should start.</param>
    /// <param name="toTime">The timestamp up to which the data retrieval should end.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of IEnumerable that defines a analysis function </returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IEnumerable<AnalysisDatatypeWithItem>> RetrieveHistoricalAnalysisDataAsync(
    ClientAppId clientAppId,
    IEnumerable<(DatatypeId datatypeId, ItemId itemId)> dataWithItemId,
    DateTimeOffset fromTime,
    DateTimeOffset toTime,
    CancellationToken ct)
    {
        // Throws when analytics is not injected.
        var task = _analyticsExecutor?.RetrieveHistoricalAnalysisDataAsync(clientAppId, dataWithItemId, fromTime, toTime, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RetrieveHistoricalAnalysisDataAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    /// Registers an analytics provider.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param> 
    /// <return>True if the registration was successful, otherwise false.</return>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<bool> AnalyticsRegisterAsync(
    ClientAppId clientAppId,
    CancellationToken ct)
    {
        // The returned bool is ignored by SubAgentsRegisterAsync; only exceptions are logged.
        var task = _analyticsExecutor?.RegisterAsync(clientAppId, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(AnalyticsRegisterAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    /// Unregisters an analytics provider.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param> 
    /// <return>True if unregistration was successful, otherwise false.</return>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<bool> AnalyticsUnregisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        var task = _analyticsExecutor?.UnregisterAsync(clientAppId, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(AnalyticsUnregisterAsync)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    /// <summary>
    /// Checks wheater the client  is registered AnalyticsExecutor or not
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <return>returns true if registered to analyticsExecutor</return>
    public bool IsClientAppIdRegisteredWithAnalytics(ClientAppId clientAppId)
    {
        var executor = _analyticsExecutor;
        // Throws rather than returning false when analytics is missing, so callers must catch it.
        return executor?.IsRegistered(clientAppId) ?? throw new ExecutorNotInitializedException(
            $"{nameof(IsClientAppIdRegisteredWithAnalytics)}: {nameof(AnalyticsExecutor)} is not initialized");
    }

    #endregion

    #region [Instrumentation API]

    /// <summary>
    /// Collects a specific datatype item.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeId">The datatype identifier.</param>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="maximumAge">The maximum age of the collected data.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The collected collection datatype items.</returns>
    public Task<IAsyncEnumerable<ICollectionDatatypeItem>> CollectDatatypeAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        TimeSpan maximumAge,
        CancellationToken ct)
    {
        // The message names the method rather than the executor type.
        var task = _collectionExecutor?.CollectDatatypeAsync(clientAppId, datatypeId, itemId, maximumAge, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(CollectDatatypeAsync)}: {nameof(CollectDatatypeAsync)} is not initialized");
    }

    /// <summary>
    /// Retrieves data asynchronously based on the provided parameters.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeId">The datatype identifier.</param>
    /// <param name="itemId">The item identifier.</param>
    /// <param name="from">The starting point for data retrieval.</param>
    /// <param name="to">The ending point for data retrieval.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of IAsyncEnumerable</returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IAsyncEnumerable<ICollectionDatatypeItem>> RetrieveDataAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken ct)
    {
        // Single datatype form; the list form below uses a different overload.
        var task = _collectionExecutor?.RetrieveDataAsync(clientAppId, datatypeId, itemId, from, to, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RetrieveDataAsync)}: {nameof(RetrieveDataAsync)} is not initialized");
    }

    /// <summary>
    ///     Collects DatatypeIdItem from a collection of DatatypeIdItem.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeIdWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="maximumAge">The maximum age of the collected data.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The IEnumerable of collected collection types instances.</returns>
    public Task<IEnumerable<CollectionDatatypeWithItem>> CollectDatatypeAsync(
        ClientAppId clientAppId,        
        IEnumerable<(DatatypeId datatypeId, ItemId itemId)> datatypeIdWithItemId,
        TimeSpan maximumAge,
        CancellationToken ct)
    {
        // maximumAge comes from a time of day in RunCollectionAsync, so it stays under 24 hours.
        var task = _collectionExecutor?.CollectDatatypeAsync(clientAppId, datatypeIdWithItemId, maximumAge, ct);
        return task ?? throw new ExecutorNotInitializedException( $"{nameof(CollectDatatypeAsync)}: {nameof(CollectDatatypeAsync)} is not initialized");
    }

    /// <summary>
    /// Retrieves historical data from a collection of DatatypeIdItems between a specified time.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeIdWithItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="from">retrieve data from date</param>
    /// <param name="to">retrieve data to date</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The IEnumerable of retrieved collection types instances.</returns>
    public Task<IEnumerable<CollectionDatatypeWithItem>> RetrieveHistoricalClientCollectionDataAsync(
        ClientAppId clientAppId,
        IEnumerable<(DatatypeId datatypeId, ItemId itemId)> datatypeIdWithItemId,
        DateTimeOffset from,
        DateTimeOffset to,
        CancellationToken ct)
    {
        // Wraps the executor's RetrieveDataAsync list overload; the message names that method.
        var task = _collectionExecutor?.RetrieveDataAsync(clientAppId, datatypeIdWithItemId, from, to, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(RetrieveDataAsync)}: {nameof(RetrieveDataAsync)} is not initialized");
    }

    /// <summary>
    /// Subscribes to a specific datatype and receives notifications of changes.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="datatypeId">The datatype identifier to subscribe to.</param>
    /// <param name="itemId">The item identifier to subscribe to.</param>
    /// <param name="observer">An observer which is subscribed to an observable that provides Instrumentation event notifications.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of Task that defines a collection execution function</returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        IObserver<DatatypeStreamingArg> observer,
        CancellationToken ct)
    {
        // The caller owns the returned disposable that ends the subscription.
        var task = _collectionExecutor?.SubscribeToDatatypeAsync(
            clientAppId, datatypeId, itemId, observer, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(SubscribeToDatatypeAsync)}: {nameof(SubscribeToDatatypeAsync)} is not initialized");
    }

    /// <summary>
    /// Overloaded method that allows for subscribing to multiple datatypes.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="typeIdAndItemId">    
    /// An enumerable of tuple respective value for the DatatypeId enum, represents a datatype identifier.
    /// An enumerable of tuple representing the respective value for the ItemId enum <see cref="ItemId"/>Represents an item id
    /// specifying specific instance of the datatype.</param>
    /// <param name="observer">An observer which is subscribed to an observable that provides Instrumentation event notifications.</param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    ///  <returns>An instance of Task that defines a collection execution function</returns>
    ///  <exception cref="ExecutorNotInitializedException">Thrown when an instance of ExecutorNotInitializedException occurs.</exception>
    public Task<IMarshalableDisposable> SubscribeToDatatypeAsync(
        ClientAppId clientAppId,
        IEnumerable<(DatatypeId datatypeId, ItemId itemId)> typeIdAndItemId,
        IObserver<DatatypeStreamingArg> observer,
        CancellationToken ct)
    {
        // One observer receives events for every pair in the list.
        var task = _collectionExecutor?.SubscribeToDatatypeAsync(
            clientAppId,    
            typeIdAndItemId,
            observer, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(SubscribeToDatatypeAsync)}: {nameof(SubscribeToDatatypeAsync)} is not initialized");
    }

    /// <summary>
    /// Registers the client application ID with the collection executor.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    /// <returns>true if registration is success; otherwise, false.</returns>
    public Task<bool> CollectionRegisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        // Called only for ids not yet registered with collection.
        var task = _collectionExecutor?.RegisterAsync(clientAppId, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(CollectionRegisterAsync)}: {nameof(CollectionExecutor)} is not initialized");
    }

    /// <summary>
    /// Unregisters a client app ID from the collection executor.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    /// <returns>true if unregistration is success; otherwise, false.</returns>
    public Task<bool> CollectionUnregisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        var task = _collectionExecutor?.UnregisterAsync(clientAppId, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(CollectionUnregisterAsync)}: {nameof(CollectionExecutor)} is not initialized");
    }

    /// <summary>
    /// Checks wheater the client id is registered with collection executor.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <returns>true if corresponding client id is registered with collection executor; otherwise, false.</returns>
    public bool IsClientAppIdRegisteredWithCollection(ClientAppId clientAppId)
    {
        var executor = _collectionExecutor;
        // Throws, not false, when collection is missing; SubAgentsRegisterAsync catches and logs
        // it.
        return executor?.IsRegistered(clientAppId) ?? throw new ExecutorNotInitializedException(
            $"{nameof(IsClientAppIdRegisteredWithCollection)}: {nameof(CollectionExecutor)} is not initialized");
    }

    #endregion

    #region [Transmission API]

    /// <summary>
    /// Transmits a collection of collection datatypes with item and analysis collection datatypes with items to an ASTRA server.
    /// </summary>
    /// <param name="clientInfo">Client information.</param>
    /// <param name="configuration">Transmission configuration.</param>
    /// <param name="collectionData"> an instance of CollectionDatatypeWithItem involves collection of collections frame work type</param>
    /// <param name="analysisData"> an instance of AnalysisDatatypeWithItem involves collection of analysis frame work type</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Transmission identifier.</returns>
    /// <exception cref="ExecutorNotInitializedException"></exception>
    public Task<TransmissionId> TransmitCollectionAndAnalysisDatatypeItems(
    ClientInformation clientInfo,
    TransmissionConfiguration configuration,
    IEnumerable<CollectionDatatypeWithItem>? collectionData,
    IEnumerable<AnalysisDatatypeWithItem>? analysisData,
    CancellationToken ct)
    {
        // Either sequence may be null; UploadDataToAstraAsync calls this only when at least one
        // has items.
        var task = _transmissionExecutor?.TransmitCollectionAndAnalysisDatatypeItems(
            clientInfo, configuration, collectionData, analysisData, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(TransmitCollectionAndAnalysisDatatypeItems)}: {nameof(TransmissionExecutor)} is not initialized");
    }

    /// <summary>
    /// Transmits an alert with datatype items to an ASTRA server.
    /// </summary>
    /// <param name="clientInfo">Client information.</param>
    /// <param name="configuration">Transmission configuration.</param>
    /// <param name="data">An instance of AlertDatatypeWithItem involves collection of alert frame work type data</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Transmission identifier.</returns>
    /// <exception cref="ExecutorNotInitializedException"></exception>
    public Task<TransmissionId> TransmitAlertDatatypeItems(
        ClientInformation clientInfo,
        TransmissionConfiguration configuration,
        IEnumerable<AlertDatatypeWithItem>? data,
        CancellationToken ct)
    {
        // Throws immediately if transmission was never injected or was uninitialized.
        var task =
            _transmissionExecutor?.TransmitAlertDatatypeItems(clientInfo, configuration, data, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(TransmitAlertDatatypeItems)}: {nameof(TransmissionExecutor)} is not initialized");
    }

    /// <summary>
    /// Registers a client application ID with the transmission executor.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    /// <returns>True if registration successful.</returns>
    public Task<bool> TransmissionRegisterAsync(ClientAppId clientAppId, CancellationToken ct)
    {
        // Only the default orchestrator id is registered here by this class.
        var task = _transmissionExecutor?.RegisterAsync(clientAppId, ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(TransmissionRegisterAsync)}: {nameof(TransmissionExecutor)} is not initialized");
    }

    /// <summary>
    /// Unregister transmission executor.
    /// </summary>
    /// <param name="ct"> A cancellation token that can be used to cancel the operation.</param>
    /// <returns>True if the transmission executor has been successfully unregistered; otherwise, false.</returns>
    public Task<bool> TransmissionUnregisterAsync(CancellationToken ct)
    {
        // Takes no client id, unlike the other unregister calls.
        var task = _transmissionExecutor?.UnregisterAsync(ct);
        return task ?? throw new ExecutorNotInitializedException(
            $"{nameof(TransmissionUnregisterAsync)}: {nameof(TransmissionExecutor)} is not initialized");
    }

    /// <summary>
    /// Registers a callback function to be invoked when the transmission state changes.
    /// </summary>
    /// <param name="func">The callback function to be registered.</param>
    public void RegisterTransmissionStateChanged(TransmissionNotificationCallback func)
    {
        // Throws instead of ignoring, so callers without a transmission executor fail.
        if (_transmissionExecutor == null)
        {
            throw new ExecutorNotInitializedException(
                $"{nameof(RegisterTransmissionStateChanged)}: {nameof(TransmissionExecutor)} is not initialized");
        }

        _transmissionExecutor.RegisterTransmissionStateChanged(func);
    }

    /// <summary>
    /// Unregisters a callback function from the transmission state changes.
    /// </summary>
    /// <param name="func">The callback function to be unregistered.</param>
    public void UnregisterTransmissionStateChanged(TransmissionNotificationCallback func)
    {
        if (_transmissionExecutor == null)
        {
            throw new ExecutorNotInitializedException(
                $"{nameof(UnregisterTransmissionStateChanged)}: {nameof(TransmissionExecutor)} is not initialized");
        }

        // The same delegate instance must be passed to remove it; the lambdas registered in this
        // class are not kept.
        _transmissionExecutor.UnregisterTransmissionStateChanged(func);
    }

    /// <summary>
    /// Checks whether the given client app ID is registered with the transmission executor.
    /// </summary>
    /// <param name="clientAppId">Represents a ClientAppId structure <see cref="Torritix.TechHub.Sdk.Common.Identifiers.ClientAppId"/></param>
    /// <returns>True if the client is registered, and false otherwise.</returns>
    public bool IsClientAppIdRegisteredWithTransmission(ClientAppId clientAppId)
    {
        var executor = _transmissionExecutor;
        // Throws when transmission is missing; the registration step catches this and logs it.
        return executor?.IsRegistered(clientAppId) ?? throw new ExecutorNotInitializedException(
            $"{nameof(IsClientAppIdRegisteredWithTransmission)}: {nameof(TransmissionExecutor)} is not initialized");
    }

    #endregion
}
