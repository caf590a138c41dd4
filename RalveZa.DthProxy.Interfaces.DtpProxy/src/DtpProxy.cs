using Torritix.Client.Framework.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalveZa.DthProxy.Interfaces.DtpProxy
{
    /// <summary>
    /// Value is an object, so callers cast it to the datatype they asked for; Timestamp is the time
    /// of the item, not of delivery.
    /// </summary>
    public class StampedDatatypeItem
    {
        public DateTimeOffset Timestamp;
        public string ItemId;
        public object Value;

        /// <summary>
        /// Stamped datatype item to be returned from query/subscription
        /// </summary>
        /// <param name="time">DateTimeOffset time for item</param>
        /// <param name="item">Name of datatype item</param>
        /// <param name="value">Actual value (can be any type)</param>
        public StampedDatatypeItem(DateTimeOffset time, string item, object value)
        {
            // No checks: a null item or value is stored as given.
            this.Timestamp = time;
            this.ItemId = item;
            this.Value = value;
        }
    }

    /// <summary>
    /// Several calls report failure through their return value, not by throwing:
    /// StartPeriodicCollectionRequestAsync returns null, SubscribeAsync and UnsubscribeAsync return
    /// false, and RunCustomAnalysisAsync returns an empty list, so check each result. Every call
    /// takes the datatype as a Type plus an itemId. Both ends of the time range are inclusive in
    /// RetrieveClientDataAsync and RunCustomAnalysisAsync, so adjacent windows that share an edge
    /// can return the same item twice.
    /// </summary>
    public interface IDtpProxy : IFrameworkPlugin
    {
        // Check if DTP is available (also checks if it initialized).
        Task<bool> IsDtpAvailable();

        // Check if DTP available, if so set the flag _isDtpInitialized.
        Task<bool> IsDtpInitializedAsync();

        // Start Periodic Collection.
        // PeriodicCollectionRequest is NULL if collection fails in anyway.
        Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync(Type datatypeType, string itemId, TimeSpan collectionInterval, TimeSpan requestDuration, CancellationToken cancellationToken);

        // Retrieve Periodic collection requests from DTP.
        Task<List<PeriodicCollectionRequest>> RetrievePeriodicCollectionRequestAsync(Type datatypeType, string itemId, CancellationToken cancellationToken);

        // Cancel any ongoing periodic collection.
        Task CancelPeriodicCollectionRequestAsync(Type datatypeType, string itemId, CancellationToken cancellationToken);

        /// <summary>
        /// Query DTP and returns result. Returned List contains dtp items (with timestamps) queried inclusive of input time (i.e. >=input time & <= input ToTime).
        /// If from time or end time are whole years, then it would be treated as relative time. e.g: from time 4 Years ago is actually 4 hours, indicating query should be [forintTime:Now].
        /// </summary>
        /// <param name="datatypeType">DTP proxy/datatye (e.g. CpuAnalysis) type</param>
        /// <param name="itemId">item for which query is performed</param>
        /// <param name="fromTime">Query from time</param>
        /// <param name="toTime">Query to time</param>
        /// <param name="ct">CancellationToken to cancel the query</param>
        /// <returns>List of StampedDatatypeItem</returns>
        Task<List<StampedDatatypeItem>> RetrieveClientDataAsync(Type datatypeType, string itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

        /// <summary>
        /// Collect DTP datatype and returns result on demand.
        /// </summary>
        /// <param name="datatypeType">DTP proxy/datatye (e.g. CpuAnalysis) type</param>
        /// <param name="itemId">item for which collection is performed</param>
        /// <param name="ct">CancellationToken to cancel the collectionay</param>
        /// <returns>List of StampedDatatypeItem</returns>
        Task<List<StampedDatatypeItem>> CollectDatatypeAsync(Type datatypeType, string itemId, CancellationToken ct);

        /// <summary>
        /// Run DTP analysis with query in the range [fromTime:toTime] and returns result. Both times indicate real time if they are not whole year.
        /// Analysis will be tailord to args "toTime - fromTime" if it is available otherwise it will compute default analysis at ToTime.
        /// If from time or end time are whole years, then it would be treated as relative time. e.g: from time 4 Years ago is actually 4 hours, indicating query should be [forintTime:Now].
        /// </summary>
        /// <param name="datatypeType">DTP proxy/datatye (e.g. CpuAnalysis) type</param>
        /// <param name="itemId">item for which analysis is performed</param>
        /// <param name="fromTime">Query from time</param>
        /// <param name="toTime">Query to time</param>
        /// <param name="ct">CancellationToken to cancel the query</param>
        /// <returns>List of StampedDatatypeItem (if anaylysis is available, otherwise empty list)</returns>
        Task<List<StampedDatatypeItem>> RunCustomAnalysisAsync(Type datatypeType, string itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

        /// <summary>
        /// Subscribe to DTP items for required interval.
        /// </summary>
        /// <param name="datatypeType">DTP proxy/datatye (e.g. CpuAnalysis) type</param>
        /// <param name="itemId">item for which analysis is subscribed</param>
        /// <param name="ct">CancellationToken to cancel the subscription</param>
        /// <returns>true on successful subscription, otherwise false</returns>
        Task<bool> SubscribeAsync(Type datatypeType, string itemId, CancellationToken ct);

        /// <summary>
        /// Unsubscribe DTP items subscription for given interval.
        /// </summary>
        /// <param name="datatypeType">DTP proxy/datatye (e.g. CpuAnalysis) type</param>
        /// <param name="itemId">item for which analysis is subscribed</param>
        /// <param name="ct">CancellationToken to cancel the subscription</param>
        /// <returns>true on succesful unsubscription, otherwise false</returns>
        Task<bool> UnsubscribeAsync(Type datatypeType, string itemId, CancellationToken ct);

        // Get the dependency for analytics data type
        Task<List<Type>> GetAnalyticsDependencies(Type datatypeType);

        // Get the data collection minimum interval for a datatype
        Task<TimeSpan> GetMinDataCollectionInterval(Type datatypeType);
    }

    /// <summary>
    /// Receives the same StampedDatatypeItem batches a subscription yields; nothing here ties one
    /// batch to one datatype, so read each item's own ItemId.
    /// </summary>
    public interface IDtpSubscriptionBridge : IFrameworkPlugin
    {
        /// <summary>
        /// Receive data from datatype subscription, which will be pushed to Engine
        /// </summary>
        /// <param name="items">List of StampedDatatypeItem</param>
        void ReceiveData(List<StampedDatatypeItem> items);
    }

    /// <summary>
    /// Unlike IDtpSubscriptionBridge this does not extend IFrameworkPlugin, so any object can be
    /// handed over as the callback.
    /// </summary>
    public interface IDtpSubscriptionCallback
    {
        /// <summary>
        /// Callback for datatype subscription.  If passed to DTP will be called at specified intervals.
        /// </summary>
        /// <param name="items">List of StampedDatatypeItem</param>
        void SubscriptionCallback(List<StampedDatatypeItem> items);
    }
}
