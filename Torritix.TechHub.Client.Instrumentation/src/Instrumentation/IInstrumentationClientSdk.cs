using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Instrumentation;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

using Google.Protobuf;

namespace Torritix.TechHub.Client.Instrumentation;

/// <summary>
/// Provides an Instrumentation Client SDK interface for managing collection datatypes on the client side.
/// <para>
/// Please read through the documentation on the methods over to the <see cref="IInstrumentationClientSdk"/> class to get an understand on how to utilize methods provided to submit instrumentation data.
/// </para>
/// </summary>
/// <remarks>
/// <para>
/// Please consult the official DTP documentation for more specifics and examples of using each feature.
/// </para>
/// </remarks>
public interface IInstrumentationClientSdk : IBaseClientSdk<IClientRequestHandler>
{
    /// <summary>
    /// Get the metadata of a collection datatype based on its type.
    /// </summary>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A type that derives from <see cref="Google.Protobuf.IMessage{T}"/> and <see cref="IMetadataProvider{CollectionDatatypeMetadata}"/>.</typeparam>
    /// <returns>An <see cref="ICollectionDatatypeMetadata"/> of type <see cref="CollectionDatatypeMetadata"/>.</returns>
    Task<ICollectionDatatypeMetadata> GetMetadataAsync<T>(CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<CollectionDatatypeMetadata>, new();

    /// <summary>
    /// Get the metadata of a collection datatype based on its type.
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An <see cref="ICollectionDatatypeMetadata"/>.</returns>
    Task<ICollectionDatatypeMetadata> GetMetadataAsync(Type datatypeType, CancellationToken ct);

    /// <summary>
    /// Get the metadata of collection datatypes for a specific commodity.
    /// </summary>
    /// <param name="commodityType">The commodity type of the datatype to collect.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>A list of <see cref="ICollectionDatatypeMetadata"/>.</returns>
    IAsyncEnumerable<ICollectionDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType,
        CancellationToken ct);

    /// <summary>
    /// Get all collection datatype metadata.
    /// </summary>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>A list of <see cref="ICollectionDatatypeMetadata"/>.</returns>
    IAsyncEnumerable<ICollectionDatatypeMetadata> GetAllMetadataAsync(CancellationToken ct);

    /// <summary>
    ///     Retrieving the instrumentation data from buffers.
    ///     <para>
    ///         This API is different from other instrumentation data related APIs in that it is used to collect data in real time.
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    ///
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem{T}"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem<T>> CollectDatatypeAsync<T>(ItemId itemId,
        CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Retrieving the instrumentation data from buffers.
    ///     <para>
    ///         This API is different from other instrumentation data related APIs in that it is used to collect data in real time.
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    ///
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="maximumAge">The requested maximum age of data. If within this period, collected data is allowed to be pulled from the on-demand collection task; otherwise, a new data collection is performed.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem{T}"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem<T>> CollectDatatypeAsync<T>(ItemId itemId,
        TimeSpan maximumAge,
        CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Retrieving the instrumentation data from buffers.
    ///     <para>
    ///         This API is different from other instrumentation data related APIs in that it is used to collect data in real time.
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    ///
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem> CollectDatatypeAsync(Type datatypeType,
        ItemId itemId,
        CancellationToken ct);

    /// <summary>
    ///     Retrieving the instrumentation data from buffers.
    ///     <para>
    ///         This API is different from other instrumentation data related APIs in that it is used to collect data in real time.
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    ///
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="maximumAge">The requested maximum age of data. If within this period, collected data is allowed to be pulled from the on-demand collection task; otherwise, a new data collection is performed.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem> CollectDatatypeAsync(Type datatypeType,
        ItemId itemId,
        TimeSpan maximumAge,
        CancellationToken ct);

    /// <summary>
    ///     Request periodic instrumentation data collection over a period of time.
    ///     <para>
    ///         The client plugin will periodically generates requests to the device plugins to perform the
    ///         instrumentation data collection over the defined time period.
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="collectionInterval">The collection interval.</param>
    /// <param name="requestDuration">The request duration.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>A <see cref="PeriodicCollectionRequest"/> that tracks the periodic collection request.</returns>
    Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync<T>(ItemId itemId,
        TimeSpan collectionInterval,
        TimeSpan requestDuration,
        CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Request periodic instrumentation data collection over a period of time.
    ///     <para>
    ///         The client plugin will periodically generates requests to the device plugins to perform the
    ///         instrumentation data collection over the defined time period.
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="collectionInterval">The collection interval.</param>
    /// <param name="requestDuration">The request duration.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>A <see cref="PeriodicCollectionRequest"/> that tracks the periodic collection request.</returns>
    Task<PeriodicCollectionRequest> StartPeriodicCollectionRequestAsync(Type datatypeType,
        ItemId itemId,
        TimeSpan collectionInterval,
        TimeSpan requestDuration,
        CancellationToken ct);
    /// <summary>
    ///     Retrieve all periodic instrumentation data collection requests.
    /// </summary>
    /// <param name="itemId">The associated item ID for the datatype being collected on, or '*' for all.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <returns>An enumerator used to iterate <see cref="PeriodicCollectionRequest"/>.</returns>
    IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync<T>(ItemId itemId,
        CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Retrieve all periodic instrumentation data collection requests.
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the datatype being collected, or '*' for all items.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An enumerator used to iterate <see cref="PeriodicCollectionRequest"/>.</returns>
    IAsyncEnumerable<PeriodicCollectionRequest> RetrievePeriodicCollectionRequestAsync(Type datatypeType,
        ItemId itemId,
        CancellationToken ct);

    /// <summary>
    ///     Retrieving the instrumentation data from cache.
    /// </summary>
    /// <param name="itemId">The associated item ID for the instrumentation data, or '*' for all items.</param>
    /// <param name="fromTime">The starting time for data retrieval.</param>
    /// <param name="toTime">The ending time for data retrieval.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem{T}"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveDataAsync<T>(ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Retrieving the instrumentation data from cache.
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the instrumentation data, or '*' for all items.</param>
    /// <param name="fromTime">The starting time for data retrieval.</param>
    /// <param name="toTime">The ending time for data retrieval.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    ///     Retrieving the instrumentation data from client cache.
    /// </summary>
    /// <param name="itemId">The associated item ID for the instrumentation data, or '*' for all items.</param>
    /// <param name="fromTime">The starting time for data retrieval.</param>
    /// <param name="toTime">The ending time for data retrieval.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem{T}"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveClientDataAsync<T>(ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Retrieving the instrumentation data from client cache.
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the instrumentation data, or '*' for all items.</param>
    /// <param name="fromTime">The starting time for data retrieval.</param>
    /// <param name="toTime">The ending time for data retrieval.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveClientDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct);

    /// <summary>
    ///     Retrieving the daily instrumentation data from cache.
    /// </summary>
    /// <param name="itemId">The associated item ID for the instrumentation data, or '*' for all items.</param>
    /// <param name="requestDate">The date for daily data retrieval.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">A CollectionDatatype defined by an implementation of <see cref="ICollectionDatatypeMetadataProvider"/> and <see cref="DCF.Interfaces.Requests.Messages.IMessage{T}"/>.</typeparam>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem{T}"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem<T>> RetrieveDailyClientDataAsync<T>(ItemId itemId,
        DateTimeOffset requestDate, CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Retrieving the daily instrumentation data from cache.
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The associated item ID for the instrumentation data, or '*' for all items.</param>
    /// <param name="requestDate">The date for daily data retrieval.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>An enumerator used to iterate <see cref="StampedCollectionDatatypeItem"/> objects.</returns>
    IAsyncEnumerable<StampedCollectionDatatypeItem> RetrieveDailyClientDataAsync(Type datatypeType,
        ItemId itemId, DateTimeOffset requestDate, CancellationToken ct);

    /// <summary>
    ///     Subscribes to a datatype from the DTP service with an associated callback which gets called whenever new data is available.
    ///     <para>
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    /// <param name="itemId">The instrumentation data item id.</param>
    /// <param name="consumerCallback">The user's callback for when data is returned.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <typeparam name="T">The expected type encapsulated within the <see cref="ICollectionDatatypeItem"/>.</typeparam>
    /// <returns>A task with the subscription results.</returns>
    Task<Subscription> SubscribeAsync<T>(ItemId itemId,
        SubscriptionCallback<T, StampedCollectionDatatypeItem<T>> consumerCallback,
        CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new();

    /// <summary>
    ///     Subscribes to a datatype from the DTP service with an associated callback which gets called whenever new data is available.
    ///     <para>
    ///         The <see cref="ItemId"/> can either specific a specific item or all items.
    ///     </para>
    /// </summary>
    /// <param name="datatypeType">The message Type containg the type of the datatype to collect.</param>
    /// <param name="itemId">The instrumentation data item id.</param>
    /// <param name="consumerCallback">The user's callback for when data is returned.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>A task with the subscription results.</returns>
    Task<Subscription> SubscribeAsync(Type datatypeType,
        ItemId itemId,
        SubscriptionCallback<StampedCollectionDatatypeItem> consumerCallback,
        CancellationToken ct);

    /// <summary>
    /// Retrieve and persist a file.
    /// </summary>
    /// <param name="fileId">The secure file id for file to retrieve.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>The directory path and the file path of the persisted file.</returns>
    Task<(string directoryPath, string filePath)> RetrieveFileAsync(SecureFileId fileId,
        CancellationToken ct);

    /// <summary>
    /// Remove a file.
    /// </summary>
    /// <param name="fileId">The secure file id for file to remove.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>A task.</returns>
    Task RemoveFileAsync(SecureFileId fileId, CancellationToken ct);

    /// <summary>
    /// Does a file exist?
    /// </summary>
    /// <param name="fileId">The secure file id for file to check.</param>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>True when the file exist; otherwise false.</returns>
    Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct);

    /// <summary>
    /// Gets the current datatype restrictions for the instrumentation client.
    /// </summary>
    /// <param name="ct">A <see cref="CancellationToken"/>.</param>
    /// <returns>The current datatype restrictions.</returns>
    Task<DatatypeRestrictions> GetCurrentDatatypeRestrictionsAsync(CancellationToken ct);
}
