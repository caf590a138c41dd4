using Torritix.Client.Framework.Common.Annotations;
using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Common.Attributes;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Metadata;
using Metadata = Torritix.TechHub.Metadata;

namespace Torritix.TechHub.Client.Instrumentation
{
    /// <summary>
    /// Main interface for the DTP Instrumentation Client SDK
    /// Implements plugin interfaces for integration with DTP Client Framework and SDK services
    /// </summary>
    [DtpPlugin(
        Id,
        name: "DTP Instrumentation Client SDK",
        description: "DTP Instrumentation Software Development Kit"
    )]
    [DtpPublisher]
    [PluginRequires(Id = "{8328a7f0-21b0-41cd-85bf-7e019afd273d}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
    [DependencyKnownTypes(typeof(IClientRequestHandler))]
    [Obsolete("Please use the IInstrumentationClientSdk interface instead of the InstrumentationClientSdk class", false)]
    public sealed partial class InstrumentationClientSdk : BaseClientSdk<IClientRequestHandler>, IInstrumentationClientSdk
    {
        private const string Id = "{8b6c68f2-2ea7-4081-9747-6f58b486cd52}";
        private const string Name = "DTP Instrumentation Client SDK";
        private const string LogId = "INST_SDK";
        private const string Description = "DTP Instrumentation Software Development Kit";

        /// <summary>
        /// Initializes a new instance of the InstrumentationClientSdk class
        /// </summary>
        /// <param name="agent">The DTP Client Framework agent</param>
        public InstrumentationClientSdk(IAgent agent)
            : base(agent, LogId)
        {
        }

#if INSTRUMENTATION_SDK_REPEATED_MEMBERS // CollectDatatypeHelperAsync and GetMetadataByCommodityAsync stand in InstrumentationClientSdk.CollectionHelpers.cs and .MetadataAndRestrictions.cs (this helper calls CollectDatatypeAsync, which calls it back)
        /// <summary>
        /// This method is used in the CollectDatatypeAsync method to collect data from the DTP server. 
        /// Can not be a typed method due to limitations with generics, casting and eventual type checking.
        /// </summary>
        private async IAsyncEnumerable<StampedCollectionDatatypeItem> CollectDatatypeHelperAsync(Type datatypeType, ItemId itemId,
            TimeSpan? maximumAge, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            // Splits on maximumAge so that one helper can feed both public non-generic overloads.
            // The datatype is passed as a Type because the generic constraints cannot be expressed
            // here.
            if (!maximumAge.HasValue)
            {
                await foreach (var item in CollectDatatypeAsync(datatypeType, itemId, ct))
                    yield return item;    
            }
            else
            {
                await foreach (var item in CollectDatatypeAsync(datatypeType, itemId, maximumAge.Value, ct))
                    yield return item;
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<ICollectionDatatypeMetadata>
            GetMetadataByCommodityAsync(CommodityType commodityType,
                [System.Runtime.CompilerServices.EnumeratorCancellation]
                CancellationToken ct)
        {
            var metadata = await GetAvailableMetadataAsync(ct);
            // The direct cast throws InvalidCastException if any available metadata entry is not
            // ICollectionDatatypeMetadata, whereas the as-cast below would yield null.
            foreach (var metadataItem in metadata.Where(x => ((ICollectionDatatypeMetadata)x).CommodityType == commodityType))
            {
                yield return metadataItem as ICollectionDatatypeMetadata;
            }
        }
#endif

        /// <inheritdoc />
        public async IAsyncEnumerable<ICollectionDatatypeMetadata> GetAllMetadataAsync(
            [System.Runtime.CompilerServices.EnumeratorCancellation]
            CancellationToken ct)
        {
            // Entries that are not ICollectionDatatypeMetadata come out as null rather than being
            // skipped.
            await foreach (var metadata in GetAllCollectionDatatypeMetadataAsync(ct))
            {
                yield return metadata as ICollectionDatatypeMetadata;
            }
        }

        /// <inheritdoc />
        public async Task<ICollectionDatatypeMetadata> GetMetadataAsync<T>(CancellationToken ct)
            where T : class, IMetadataProvider<Torritix.TechHub.Metadata.CollectionDatatypeMetadata>, IMessage<T>, new()
        {
            // The parser result is not used.
            var (_, parser) = GetIdAndParser<T>(); // forces T to have valid Id and Parser.
            return await GetMetadataAsync(typeof(T), ct);
        }

        /// <inheritdoc />
        public async Task<ICollectionDatatypeMetadata> GetMetadataAsync(Type datatypeType, CancellationToken ct)
        {
#if INSTRUMENTATION_SDK_DATASET_VERSION // the other version's metadata lookup (ValidateTypeHasId, GetFilteredMetadataAsync): not in the tree
            // Rejects types that cannot supply a datatype Id before any metadata lookup runs.
            if (!this.ValidateTypeHasId(datatypeType))
            {
                throw new MetadataException($"{datatypeType.Name} is not a provider of {nameof(Metadata.CollectionDatatypeMetadata)}");
            }
            var metadata = await GetFilteredMetadataAsync(datatypeType, ct);

            // A null or empty filter result throws rather than returning null, so callers always
            // get metadata or an exception.
            return metadata?.FirstOrDefault() as ICollectionDatatypeMetadata ?? throw new MetadataException("Unable to resolve any metadata for " + datatypeType.Name + ".");
#endif
            return await GetDatatypeMetadataAsync(datatypeType, ct);
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> CollectDatatypeAsync<T>(ItemId itemId,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            // Readiness is awaited here and again by the non-generic overload this delegates to.
            // The repeat call must stay harmless.
            await EnsureReadinessAsync(ct);
            // The non-generic path parses each item as typeof(T); its value is wrapped typed here.
            await foreach (var item in CollectDatatypeAsync(typeof(T), itemId, ct))
                yield return new StampedCollectionDatatypeItem<T>((T)item.Value, item.Timestamp, item.ItemId);
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> CollectDatatypeAsync<T>(ItemId itemId, TimeSpan maximumAge,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
            var items = CollectDatatypeAsync(typeof(T), itemId, maximumAge, ct);
            await foreach (var item in items)
            {
                // Same wrapping as the overload without maximumAge. Items are produced lazily, so
                // failures show up while iterating, not at the call.
                yield return new StampedCollectionDatatypeItem<T>((T)item.Value, item.Timestamp, item.ItemId);
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> CollectDatatypeAsync(Type datatypeType, ItemId itemId,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            await foreach (var item in CollectDatatypeHelperAsync(datatypeType, itemId, null, ct))
                yield return item;
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> CollectDatatypeAsync(Type datatypeType, ItemId itemId, TimeSpan maximumAge,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            await foreach (var item in CollectDatatypeHelperAsync(datatypeType, itemId, maximumAge, ct))
                yield return item;
        }

        /// <inheritdoc />
        public async Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync<T>(
            ItemId itemId, TimeSpan collectionInterval, TimeSpan requestDuration, CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
            // Zero is rejected as well as negative values, since the check is Ticks <= 0, even
            // though the message mentions only negative.
            if (collectionInterval.Ticks <= 0)
            {
                throw new InvalidIntervalException("Collection interval cannot be negative");
            }

            // A zero duration is also rejected. Both checks run after readiness but before
            // anything reaches the request handler.
            if (requestDuration.Ticks <= 0)
            {
                throw new InvalidDurationException("Request duration cannot be negative");
            }

            var (datatypeId, _) = GetIdAndParser<T>();
            var requestId = await RequestHandler.StartPeriodicCollectionRequestAsync(ClientAppId,
                datatypeId, itemId, collectionInterval, requestDuration, ct);

            Log.Debug($"{nameof(StartPeriodicCollectionRequestAsync)}: Registered request for datatype {datatypeId} with requestId: {requestId}");

            // The cancel delegate captures datatypeId, itemId and this call's token, not the
            // requestId. Cancelling targets the datatype and item pair. A token cancelled later
            // also affects the cancel call.
            var cancelRequest = CreateCancelRequestDelegate(datatypeId, itemId, ct);

            // The start time is the local UtcNow taken after registration, not a time reported by
            // the service. The reason is Periodic, as for every periodic request.
            var requestData = new CollectionRequestData(ClientAppId,
                datatypeId, itemId, collectionInterval, requestDuration) { RequestId = requestId, Received = DateTimeOffset.UtcNow };
            return new PeriodicCollectionRequest(requestData, cancelRequest);
        }

        /// <inheritdoc />
        public async Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync(Type datatypeType,
            ItemId itemId, TimeSpan collectionInterval, TimeSpan requestDuration, CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            if (collectionInterval.Ticks <= 0)
            {
                throw new InvalidIntervalException("Collection interval cannot be negative");
            }

            if (requestDuration.Ticks <= 0)
            {
                throw new InvalidDurationException("Request duration cannot be negative");
            }

            var (datatypeId, _) = GetIdAndParser(datatypeType);
            var requestId = await RequestHandler.StartPeriodicCollectionRequestAsync(ClientAppId,
                datatypeId, itemId, collectionInterval, requestDuration, ct);
            
            Log.Debug($"{nameof(StartPeriodicCollectionRequestAsync)}: Registered request for datatype {datatypeId} with requestId: {requestId}");

            var cancelRequest = CreateCancelRequestDelegate(datatypeId, itemId, ct);

            var requestData = new CollectionRequestData(ClientAppId,
                datatypeId, itemId, collectionInterval, requestDuration) { RequestId = requestId, Received = DateTimeOffset.UtcNow };
            return new PeriodicCollectionRequest(requestData, cancelRequest);
        }

#if INSTRUMENTATION_SDK_DATASET_VERSION // the other version: periodic requests and stored data read as data sets through handler calls (RetrieveIdentifiableDataAsync, typed data sets, delta models) that the handler in the tree (021) does not have; the built forms follow and stand in InstrumentationClientSdk.DataRetrieval.cs and .PeriodicCollectionRequests.cs
        /// <inheritdoc />
        public async IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync<T>(ItemId itemId,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
            var (datatypeId, _) = GetIdAndParser<T>();
            // This first lookup gets the set of request IDs for the item. Each ID is then resolved
            // on its own below.
            var requestDataSet = await RequestHandler.RetrieveIdentifiableDataAsync<
                DataSet<PeriodicCollectionRequestData, CollectionRequestId>>(ClientAppId, 
                datatypeId, DataSetName.AllCollectionRequestIds, itemId, ct);

            if (requestDataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrievePeriodicCollectionRequestAsync)}: No collection request data found for datatype '{datatypeId}'");
                yield break;
            }

            // Count and Data are checked separately. A set can report a non-zero Count and still
            // have an empty Data sequence, or the reverse, and both cases end the enumeration
            // quietly.
            if (requestDataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrievePeriodicCollectionRequestAsync)}: No registered request for datatype '{datatypeId}'");
                yield break;
            }

            if (!requestDataSet.Data.Any())
            {
                Log.Debug(
                    $"{nameof(RetrievePeriodicCollectionRequestAsync)}: No registered request for datatype '{datatypeId}'");
                yield break;
            }

            Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: Found '{requestDataSet.Count}' requests for datatype '{datatypeId}'");

            foreach (var requestData in requestDataSet.Data)
            {
                // A single null entry is skipped rather than aborting, unlike the per-request
                // lookups below, which throw.
                if (requestData == null)
                {
                    Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: Null request data");
                    continue;
                }

                var requestId = requestData.RequestId;
                var requestInfoItem = await RequestHandler.RetrieveIdentifiableDataAsync<
                        DataSetItem<PeriodicCollectionRequestData, CollectionRequestId>>(ClientAppId,
                    datatypeId, DataSetName.AllCollectionRequestIds, requestId, ct);

                // Once an ID is listed, missing details are treated as corrupt data. An exception
                // stops the enumeration partway, after earlier requests have already been yielded.
                if (requestInfoItem == null)
                {
                    throw new InvalidDataException($"No {nameof(PeriodicCollectionRequestData)} found for request ID '{requestId}'");
                }

                if (requestInfoItem.Data == null)
                {
                    throw new InvalidDataException($"Null {nameof(PeriodicCollectionRequestData)} found for request ID '{requestId}'");
                }

                var requestInfo = requestInfoItem.Data;
                // Every yielded request gets its own delegate, but they all cancel by datatype and
                // item. Calling any one of them targets the same pair.
                var cancelRequest = CreateCancelRequestDelegate(datatypeId, itemId, ct);

                // The PeriodicCollectionRequest is built from the CollectionRequestData lookup,
                // not from the PeriodicCollectionRequestData fetched above. That earlier fetch
                // only serves as an existence check.
                var requestInfoDataInfo =
                        await RequestHandler.RetrieveIdentifiableDataAsync<
                            DataInfo<CollectionRequestData, CollectionRequestId>>(ClientAppId,
                        datatypeId, DataSetName.AllCollectionRequestIds, requestId, ct) ??
                    throw new InvalidDataException($"No {nameof(CollectionRequestData)} found for request ID '{requestId}'");

                if (requestInfoDataInfo.Data == null)
                {
                    throw new InvalidDataException($"Null {nameof(CollectionRequestData)} found for request ID '{requestId}'");
                }

                var requestData1 = requestInfoDataInfo.Data;

                var pcr = new PeriodicCollectionRequest(requestData1, cancelRequest);

                yield return pcr;
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync(Type datatypeType,
            ItemId itemId, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            var (datatypeId, _) = GetIdAndParser(datatypeType);
            var requestDataSet = await RequestHandler.RetrieveIdentifiableDataAsync<
                DataSet<PeriodicCollectionRequestData, CollectionRequestId>>(ClientAppId, 
                datatypeId, DataSetName.AllCollectionRequestIds, itemId, ct);

            if (requestDataSet == null)
            {
                Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: No collection request data found for datatype '{datatypeId}'");
                yield break;
            }

            if (requestDataSet.Count == 0)
            {
                Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: No registered request for datatype '{datatypeId}'");
                yield break;
            }

            if (!requestDataSet.Data.Any())
            {
                Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: No registered request for datatype '{datatypeId}'");
                yield break;
            }

            Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: Found '{requestDataSet.Count}' requests for datatype '{datatypeId}'");

            foreach (var requestData in requestDataSet.Data)
            {
                if (requestData == null)
                {
                    Log.Debug($"{nameof(RetrievePeriodicCollectionRequestAsync)}: Null request data");
                    continue;
                }

                var requestId = requestData.RequestId;
                var requestInfoItem = await RequestHandler.RetrieveIdentifiableDataAsync<
                        DataSetItem<PeriodicCollectionRequestData, CollectionRequestId>>(ClientAppId,
                    datatypeId, DataSetName.AllCollectionRequestIds, requestId, ct);

                if (requestInfoItem == null)
                {
                    throw new InvalidDataException($"No {nameof(PeriodicCollectionRequestData)} found for request ID '{requestId}'");
                }

                if (requestInfoItem.Data == null)
                {
                    throw new InvalidDataException($"Null {nameof(PeriodicCollectionRequestData)} found for request ID '{requestId}'");
                }

                var requestInfo = requestInfoItem.Data;
                // Same as the generic overload: the delegate cancels by datatype and item, not by
                // request ID.
                var cancelRequest = CreateCancelRequestDelegate(datatypeId, itemId, ct);

                // The yielded request uses this CollectionRequestData. The earlier item lookup
                // only has to exist.
                var requestInfoDataInfo =
                        await RequestHandler.RetrieveIdentifiableDataAsync<
                            DataInfo<CollectionRequestData, CollectionRequestId>>(ClientAppId,
                        datatypeId, DataSetName.AllCollectionRequestIds, requestId, ct) ??
                    throw new InvalidDataException($"No {nameof(CollectionRequestData)} found for request ID '{requestId}'");

                if (requestInfoDataInfo.Data == null)
                {
                    throw new InvalidDataException($"Null {nameof(CollectionRequestData)} found for request ID '{requestId}'");
                }

                var requestData1 = requestInfoDataInfo.Data;
                var pcr = new PeriodicCollectionRequest(requestData1, cancelRequest);

                yield return pcr;
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveDataAsync<T>(ItemId itemId, DateTimeOffset from, DateTimeOffset to,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
            // Checked after readiness, so an invalid range is reported only once the client is
            // ready.
            EnsureCorrectTimeParameters(from, to);
            var (datatypeId, parser) = GetIdAndParser<T>();
            var dataSet = await RequestHandler.RetrieveDailyClientDataAsync<T>(
                ClientAppId, datatypeId, itemId, from, to,
                ct);

            if (dataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDataAsync)} for dataType '{typeof(T)}' from '{from}' to '{to}': No dataSet retrieved");
                yield break;
            }

            if (dataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrieveDataAsync)} for dataType '{typeof(T).FullName}' from '{from}' to '{to}': dataSet is empty");
                yield break;
            }

            // A null Data with a non-zero Count is treated as empty, not as an error.
            if (dataSet.Data == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDataAsync)} for dataType '{typeof(T).FullName}' from '{from}' to '{to}': empty data");
                yield break;
            }

            // The delta model is loaded once per call, only after data is known to exist, and is
            // shared by every item.
            var deltaModel = await EnsureTypeDeltaModelAsync(ct);

            foreach (var item in dataSet.Data)
            {
                // Each raw item is first upgraded to the current container format, then stamped
                // with its datatype Id and the delta model.
                var stampedItem =
                    EnsureStampedDatatypeItem(
                        EnsureDataTransferforwardUpgradedDataTransferDatatypeItemContainer(item, parser)
                        , datatypeId, deltaModel);
                yield return new StampedCollectionDatatypeItem<T>(stampedItem);
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveClientDataAsync<T>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
            EnsureCorrectTimeParameters(fromTime, toTime);
            var (datatypeId, parser) = GetIdAndParser<T>();
            var dataSet = await RequestHandler.RetrieveClientDataAsync<T>(
                ClientAppId, datatypeId, itemId, fromTime, toTime,
                ct);

            if (dataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveClientDataAsync)} for dataType '{typeof(T)}' from '{fromTime}' to '{toTime}': No dataSet retrieved");
                yield break;
            }

            if (dataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrieveClientDataAsync)} for dataType '{typeof(T).FullName}' from '{fromTime}' to '{toTime}': dataSet is empty");
                yield break;
            }

            if (dataSet.Data == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveClientDataAsync)} for dataType '{typeof(T).FullName}' from '{fromTime}' to '{toTime}': empty data");
                yield break;
            }

            var deltaModel = await EnsureTypeDeltaModelAsync(ct);
            foreach (var item in dataSet.Data)
            {
                // The item is upgraded before filtering because the timestamp is read from the
                // upgraded header.
                var temp = EnsureDataTransferforwardUpgradedDataTransferDatatypeItemContainer(item, parser);
                
                // Filter by CollectedAt timestamp since DailyClientDataSet items might span multiple days
                if (temp.Header != null && temp.Header.CollectedAt != null)
                {
                    var collectedTime = temp.Header.CollectedAt.ToDateTimeOffset();
                    // The lower bound is inclusive and the upper bound exclusive, so back-to-back
                    // windows never return an item twice. Example: with from 10:00 and to 11:00,
                    // an item at 11:00 belongs only to the next window.
                    if (collectedTime < fromTime || collectedTime >= toTime)
                        continue;
                }
                
                var stampedItem =
                    EnsureStampedDatatypeItem(temp, datatypeId, deltaModel);
                yield return new StampedCollectionDatatypeItem<T>(stampedItem);
            }
        }
        
        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveDailyClientDataAsync<T>(
            ItemId itemId, DateTimeOffset date, 
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
                
            var (datatypeId, parser) = GetIdAndParser<T>();
            
            // Get the daily data set for the specific day
            var dataSet = await RequestHandler.RetrieveDailyClientDataAsync<T>(
                ClientAppId, datatypeId, itemId, date, date.AddDays(1), ct);

            if (dataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDailyClientDataAsync)} for dataType '{typeof(T)}' on date '{date:yyyy-MM-dd}': No dataSet retrieved");
                yield break;
            }

            if (dataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrieveDailyClientDataAsync)} for dataType '{typeof(T).FullName}' on date '{date:yyyy-MM-dd}': dataSet is empty");
                yield break;
            }

            if (dataSet.Data == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDailyClientDataAsync)} for dataType '{typeof(T).FullName}' on date '{date:yyyy-MM-dd}': empty data");
                yield break;
            }

            var deltaModel = await EnsureTypeDeltaModelAsync(ct);
            // The comparison uses the calendar date in date's own offset, with the time of day
            // dropped.
            var targetDate = date.Date;
            
            foreach (var item in dataSet.Data)
            {
                var container = EnsureDataTransferforwardUpgradedDataTransferDatatypeItemContainer(item, parser);
                
                // Only filter by CollectedAt date in header if available
                if (container.Header != null && container.Header.CollectedAt != null)
                {
                    var collectedTime = container.Header.CollectedAt.ToDateTimeOffset();
                    // The requested range is date to date+1 day, but the daily set can hold items
                    // from other days. Only items whose CollectedAt calendar date matches are
                    // kept. Items without a header or timestamp always pass. CollectedAt is
                    // taken to date's offset first, so both are calendar dates in that offset.
                    if (collectedTime.ToOffset(date.Offset).Date != targetDate)
                        continue;
                }

                // Return the item regardless of Payload content
                // The daily data set represents what was collected on that day
                var stampedItem = EnsureStampedDatatypeItem(container, datatypeId, deltaModel);
                yield return new StampedCollectionDatatypeItem<T>(stampedItem);
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveDataAsync(Type datatypeType, ItemId itemId,
            DateTimeOffset from, DateTimeOffset to, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            // Here the time arguments are checked before readiness, while the generic overloads
            // check readiness first. Either way a bad range fails before any request goes out.
            EnsureCorrectTimeParameters(from, to);
            await EnsureReadinessAsync(ct);

            var (datatypeId, parser) = GetIdAndParser(datatypeType);
            // The delta-model load starts before the data fetch so the two run in parallel. It is
            // awaited only after the empty-result checks. On an early exit that task is never
            // awaited.
            var deltaModelTask = EnsureTypeDeltaModelAsync(ct);
            var dataSet = await RequestHandler.RetrieveDailyClientDataAsync(
                ClientAppId, datatypeId, itemId, from, to,
                ct);

            if (dataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDataAsync)} for dataType '{datatypeType}' from '{from}' to '{to}': No dataSet retrieved");
                yield break;
            }

            if (dataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrieveDataAsync)} for dataType '{datatypeType}' from '{from}' to '{to}': dataSet is empty");
                yield break;
            }

            if (dataSet.Data == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDataAsync)} for dataType '{datatypeType}' from '{from}' to '{to}': empty data");
                yield break;
            }

            var deltaModel = await deltaModelTask;

            foreach (var item in dataSet.Data)
            {
                // The data type is only known at runtime, so a fresh instance is created to reach
                // its IDataTransfer upgrade logic. This needs a public parameterless constructor
                // and a type that implements IDataTransfer, or the call throws.
                var upgradedItem = ((IDataTransfer)Activator.CreateInstance(datatypeType)!)
                    .EnsureTransferforwardUpgradedContainer(item, parser);

                yield return new StampedCollectionDatatypeItem(EnsureStampedDatatypeItem(upgradedItem, datatypeId, deltaModel), datatypeType);
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveClientDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset fromTime,
            DateTimeOffset toTime, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            EnsureCorrectTimeParameters(fromTime, toTime);
            await EnsureReadinessAsync(ct);

            var (datatypeId, parser) = GetIdAndParser(datatypeType);

            var deltaModelTask = EnsureTypeDeltaModelAsync(ct);
            var dataSet = await RequestHandler.RetrieveClientDataAsync(
                ClientAppId, datatypeId, itemId, fromTime, toTime,
                ct);

            if (dataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveClientDataAsync)} for dataType '{datatypeType}' from '{fromTime}' to '{toTime}': No dataSet retrieved");
                yield break;
            }

            if (dataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrieveClientDataAsync)} for dataType '{datatypeType}' from '{fromTime}' to '{toTime}': dataSet is empty");
                yield break;
            }

            if (dataSet.Data == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveClientDataAsync)} for dataType '{datatypeType}' from '{fromTime}' to '{toTime}': empty data");
                yield break;
            }

            var deltaModel = await deltaModelTask;
            foreach (var item in dataSet.Data)
            {
                var upgradedItem =
                    ((IDataTransfer)Activator.CreateInstance(datatypeType)!).EnsureTransferforwardUpgradedContainer(item,
                        parser);
                
                // Filter by CollectedAt timestamp since DailyClientDataSet items might span multiple days
                if (upgradedItem.Header != null && upgradedItem.Header.CollectedAt != null)
                {
                    var collectedTime = upgradedItem.Header.CollectedAt.ToDateTimeOffset();
                    // Same rule as the generic overload: the window includes fromTime and excludes
                    // toTime. Items without a CollectedAt header are never filtered out here, so
                    // they pass for any window.
                    if (collectedTime < fromTime || collectedTime >= toTime)
                        continue;
                }
                
                yield return new StampedCollectionDatatypeItem(EnsureStampedDatatypeItem(upgradedItem, datatypeId, deltaModel), datatypeType);
            }
        }
        
        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveDailyClientDataAsync(Type datatypeType, ItemId itemId, 
            DateTimeOffset date, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);

            var (datatypeId, parser) = GetIdAndParser(datatypeType);

            var deltaModelTask = EnsureTypeDeltaModelAsync(ct);
            // Get the daily data set for the specific day
            var dataSet = await RequestHandler.RetrieveDailyClientDataAsync(
                ClientAppId, datatypeId, itemId, date, date.AddDays(1), ct);

            if (dataSet == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDailyClientDataAsync)} for dataType '{datatypeType}' on date '{date:yyyy-MM-dd}': No dataSet retrieved");
                yield break;
            }

            if (dataSet.Count == 0)
            {
                Log.Debug(
                    $"{nameof(RetrieveDailyClientDataAsync)} for dataType '{datatypeType}' on date '{date:yyyy-MM-dd}': dataSet is empty");
                yield break;
            }

            if (dataSet.Data == null)
            {
                Log.Debug(
                    $"{nameof(RetrieveDailyClientDataAsync)} for dataType '{datatypeType}' on date '{date:yyyy-MM-dd}': empty data");
                yield break;
            }

            var deltaModel = await deltaModelTask;
            var targetDate = date.Date;
            
            foreach (var item in dataSet.Data)
            {
                var upgradedItem =
                    ((IDataTransfer)Activator.CreateInstance(datatypeType)!).EnsureTransferforwardUpgradedContainer(item,
                        parser);
                        
                // Only filter by CollectedAt date in header if available
                if (upgradedItem.Header != null && upgradedItem.Header.CollectedAt != null)
                {
                    var collectedTime = upgradedItem.Header.CollectedAt.ToDateTimeOffset();
                    // Same day filter as the generic overload. An item with no CollectedAt is kept
                    // because there is nothing to compare.
                    if (collectedTime.ToOffset(date.Offset).Date != targetDate)
                        continue;
                }

                // Return the item regardless of Payload content
                // The daily data set represents what was collected on that day
                yield return new StampedCollectionDatatypeItem(EnsureStampedDatatypeItem(upgradedItem, datatypeId, deltaModel), datatypeType);
            }
        }
#endif

        /// <inheritdoc />
        public async IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync<T>(ItemId itemId,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await foreach (var request in RetrievePeriodicCollectionRequestAsync(typeof(T), itemId, ct))
                yield return request;
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveDataAsync(Type datatypeType, ItemId itemId,
            DateTimeOffset from, DateTimeOffset to, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            var (datatypeId, _) = GetIdAndParser(datatypeType);

            await foreach (var item in RequestHandler.RetrieveCollectionDatatypeAsync(datatypeId, itemId, from, to, ct))
                yield return new StampedCollectionDatatypeItem(item, datatypeType);
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveClientDataAsync<T>(ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            await EnsureReadinessAsync(ct);
            var (datatypeId, _) = GetIdAndParser<T>();

            await foreach (var item in RequestHandler.RetrieveClientDataAsync(ClientAppId, datatypeId, itemId, fromTime, toTime, ct))
                yield return new StampedCollectionDatatypeItem<T>(item);
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveClientDataAsync(Type datatypeType, ItemId itemId, DateTimeOffset fromTime,
            DateTimeOffset toTime, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
        {
            await EnsureReadinessAsync(ct);
            var (datatypeId, _) = GetIdAndParser(datatypeType);

            await foreach (var item in RequestHandler.RetrieveClientDataAsync(ClientAppId, datatypeId, itemId, fromTime, toTime, ct))
                yield return new StampedCollectionDatatypeItem(item, datatypeType);
        }

        private CancelPeriodicCollectionRequest CreateCancelRequestDelegate(DatatypeId datatypeId,
            ItemId itemId, CancellationToken ct)
        {
            return async () =>
            {
                await RequestHandler.CancelPeriodicCollectionRequestAsync(ClientAppId, datatypeId, itemId, ct);
            };
        }

        /// <inheritdoc />
        public async Task<Subscription> SubscribeAsync<T>(ItemId itemId, SubscriptionCallback<T, StampedCollectionDatatypeItem<T>> consumerCallback,
            CancellationToken ct)
            where T : class, IMessage<T>, IMetadataProvider<Torritix.TechHub.Metadata.ICollectionDatatypeMetadata>, new()
        {
            // The stamped wrapper is built in a factory passed to the base subscription, so
            // callbacks receive typed items.
            return await base.SubscribeAsync<T,
                StampedCollectionDatatypeItem<T>,
                ICollectionDatatypeItem>(itemId, consumerCallback, new CreateStampedDelegate<
                StampedCollectionDatatypeItem<T>, ICollectionDatatypeItem, T>(item => new StampedCollectionDatatypeItem<T>(item)), ct);
        }

        /// <inheritdoc />
        public async Task<Subscription> SubscribeAsync(Type datatypeType, ItemId itemId,
            SubscriptionCallback<StampedCollectionDatatypeItem> consumerCallback,
            CancellationToken ct)
        {
            // The Type is captured in the factory so every callback item carries the runtime
            // datatype.
            return await base.SubscribeAsync<StampedCollectionDatatypeItem, ICollectionDatatypeItem>(datatypeType,
                itemId, consumerCallback,
                new CreateStampedDelegate<StampedCollectionDatatypeItem, ICollectionDatatypeItem>(item =>
                    new StampedCollectionDatatypeItem(item, datatypeType)), ct);
        }
        
        /// <inheritdoc />
        public async Task<DatatypeRestrictions> GetCurrentDatatypeRestrictionsAsync(CancellationToken ct)
        {
            // The restrictions come from the request handler on each call; nothing is cached here.
            await EnsureReadinessAsync(ct);
            return await RequestHandler.GetCurrentDatatypeRestrictionsAsync(ct);
        }

        /// <inheritdoc />
        public async Task<(string directoryPath, string filePath)> RetrieveFileAsync(SecureFileId fileId, CancellationToken ct)
        {
            return await base.RetrieveFileAsync(fileId, ct);
        }

#if INSTRUMENTATION_SDK_REPEATED_MEMBERS // RemoveFileAsync and FileExistsAsync stand in InstrumentationClientSdk.MetadataAndRestrictions.cs and .CollectionHelpers.cs
        /// <inheritdoc />
        public async Task RemoveFileAsync(SecureFileId fileId, CancellationToken ct)
        {
            await base.RemoveFileAsync(fileId, ct);
        }

        /// <inheritdoc />
        public async Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct)
        {
            return await base.FileExistsAsync(fileId, ct);
        }
#endif
    }
}
