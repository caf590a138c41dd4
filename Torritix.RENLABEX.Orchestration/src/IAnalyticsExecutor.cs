using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace Torritix.RENLABEX.Orchestration
{
    /// <summary>
    /// Provides wrapper operations for all calls around analytics.
    /// </summary>
    internal interface IAnalyticsExecutor : IExecutor
    {
        /// <summary>
        /// Runs the CustomAlert configured with custom parameters, for the given AppId and datatype and item pairs.
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="fromTime">Start time from which alert data needs to be executed.</param>
        /// <param name="toTime">End time until when alert data needs to be executed.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AlertDatatypeWithItem>> RunCustomAlertAsync(ClientAppId clientAppId,
                                                                            IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                            DateTimeOffset fromTime,
                                                                            DateTimeOffset toTime,
                                                                            IAlertParameters parameter,
                                                                            CancellationToken ct);

        /// <summary>
        /// Runs the DailyAlert a single time for the given app, time, and mapped datatype and item pairs.
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="date">Date joined to the midnight time, as the end time for gathering data.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AlertDatatypeWithItem>> RunDefaultDailyAlertAsync(ClientAppId clientAppId,
                                                                                  IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                                  DateOnly date,
                                                                                  CancellationToken ct);

        /// <summary>
        /// Retrieves the alert for the given app, datatype and item pair, and time span, and resolves the task with a datatype object.
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="fromTime">Start time from which alert data needs to be executed.</param>
        /// <param name="toTime">End time until when alert data needs to be executed.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AlertDatatypeWithItem>> RetrieveHistoricalClientAlertDataAsync(ClientAppId clientAppId,
                                                                                               IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                                               DateTimeOffset fromTime,
                                                                                               DateTimeOffset toTime,
                                                                                               CancellationToken ct);

        /// <summary>
        /// Retrieves the alert for the given app, type and item pair, and time span, and resolves the task with a datatype object.
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="fromTime">Start time from which alert data needs to be executed.</param>
        /// <param name="toTime">End time until when alert data needs to be executed.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AlertDatatypeWithItem>> RetrieveHistoricalAlertDataAsync(ClientAppId clientAppId,
                                                                                             IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                                             DateTimeOffset fromTime,
                                                                                             DateTimeOffset toTime,
                                                                                             CancellationToken ct);

        /// <summary>
        /// Registers an observer to receive alert notifications. This observer is tied to a specific datatype and itemId, and will only
        /// receive notifications if an alert is generated by the registered default alert for that specific type and itemId. If an alert
        /// is generated (without known schedules), the observer's OnNext will be called to provide the alert data.
        /// </summary>
        /// <param name="clientAppId">The id of the application registering as a consumer of this datatype.</param>
        /// <param name="datatypeId">The id of the datatype for which to register for alert notifications</param>
        /// <param name="itemId">The id of the item within the given datatype for which to receive alerts.</param>
        /// <param name="observer">The observer to be notified of any alerts that occur</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>A Task that represents the asyncronous operation. This task will complete after the underlying framework is notified of or has accepted the request.</returns>
        public Task SubscribeForDefaultAlertsAsync(ClientAppId clientAppId,
                                                   DatatypeId datatypeId,
                                                   ItemId itemId,
                                                   IObserver<IAlertDatatypeItem> observer,
                                                   CancellationToken ct);

        /// <summary>
        /// Unregisters an observer previously subscribed to alert notifications for the given datatype and itemId. This request can be made
        /// from a different process than the one subscribing at any time, and previous subscriptions will be canceled.
        /// </summary>
        /// <param name="clientAppId">The id of the application registering as a consumer of this datatype.</param>
        /// <param name="datatypeId">The id of the datatype for which to unregister from alert notifications</param>
        /// <param name="itemId">The id of the item of the given datatype for which to stop receiving alerts.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>A Task that represents the asyncronous operation.</returns>
        public Task UnsubscribeFromAlertsAsync(ClientAppId clientAppId,
                                               DatatypeId datatypeId,
                                               ItemId itemId,
                                               CancellationToken ct);

        /// <summary>
        /// Runs the analysis daily once at a given date for the given datatype and item pair.
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="date">Date joined to the midnight time that the analysis should be performed until.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AnalysisDatatypeWithItem>> RunDailyAnalysisAsync(ClientAppId clientAppId,
                                                                                 IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                                 DateOnly date,
                                                                                 CancellationToken ct);

        /// <summary>
        /// For an already run analysis, retrieves the analysis data by app, datatype and item, from and to time. The return task is resolved with an 
        /// IAnalysisDatatypeItem object. 
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="fromTime">Start time from which analytics data needs to be retreived.</param>
        /// <param name="toTime">End time until when analytics data needs to be retreived.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AnalysisDatatypeWithItem>> RetrieveHistoricalClientAnalysisDataAsync(ClientAppId clientAppId,
                                                                                                     IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                                                     DateTimeOffset fromTime,
                                                                                                     DateTimeOffset toTime,
                                                                                                     CancellationToken ct);

        /// <summary>
        /// For an already run analysis retrieves the analysis data by app, datatype and item, from and to time. The return task is resolved with an 
        /// IAnalysisDatatypeItem object. 
        /// </summary>
        /// <param name="clientAppId">Application ID</param>
        /// <param name="datatypeIdWithItemId">List of datatype id and item id</param>
        /// <param name="fromTime">Start time from which analytics data needs to be retreived.</param>
        /// <param name="toTime">End time until when analytics data needs to be retreived.</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>List of datatypeid and itemid.</returns>
        public Task<IEnumerable<AnalysisDatatypeWithItem>> RetrieveHistoricalAnalysisDataAsync(ClientAppId clientAppId,
                                                                                               IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId,
                                                                                               DateTimeOffset fromTime,
                                                                                               DateTimeOffset toTime,
                                                                                               CancellationToken ct);

        /// <summary>
        /// Register ThinClientApp to Anaylytics service plugin in TechHub and wait for acknowledgment.
        /// </summary>
        /// <param name="clientAppId">Thin Client ID</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean that indicates whether executor registration is successful.</returns>
        public Task<bool> RegisterAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Unregister ThinClientApp from Anaylytics service plugin in TechHub and wait for acknowledgment.
        /// </summary>
        /// <param name="clientAppId">Thin Client ID</param>
        /// <param name="ct">Cancellation token for cancelling the call.</param>
        /// <returns>Boolean that indicates whether executor is unregistered.</returns>
        public Task<bool> UnregisterAsync(ClientAppId clientAppId, CancellationToken ct);

        /// <summary>
        /// Calculates whether Analytics subsystem is registered for clientAppId.
        /// </summary>
        /// <returns>Returns boolean that indicates whether Anaylytics executor is registered</returns>
        public bool IsRegistered(ClientAppId clientAppId);
    }
}
