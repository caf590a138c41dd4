/*
 * Adds two lazy async streams to the analytics client SDK, and each waits on EnsureReadinessAsync
 * before it touches the request handler. RetrieveDatatypesAsync resolves a datatype id from a
 * runtime type and streams stored items for one item within a time window, stamping each with the
 * local time it was yielded. RetrieveCustomAlertRequestsAsync first checks that the requested
 * parameter type matches the alert metadata. It then turns each stored request's parameter string
 * into that type and pairs it with a cancel delegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// SDK for interaction with the Analytics feature in an agent
/// </summary>
#pragma warning disable CA1001 // BaseClientSDk<T> is disposable
public sealed partial class AnalyticsClientSdk
    : BaseClientSdk<IClientRequestHandler>,
    IAnalyticsClientSdk
{
    /// <summary>
    /// Streams one datatype's items for itemId between fromTime and toTime, with datatypeType
    /// choosing the datatype id.
    /// </summary>
    async IAsyncEnumerable<StampedAnalysisDatatypeItem> RetrieveDatatypesAsync(ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        Type datatypeType,
        [EnumeratorCancellation] CancellationToken ct)
    {

        // Async iterators run nothing until enumeration starts, so this wait and any failure from
        // it come on the first MoveNextAsync, not at the call.
        await EnsureReadinessAsync(ct);

        (DatatypeId id, MessageParser _) = GetIdAndParser(datatypeType);

        // The helper gets a token-taking retrieval function and a per-item mapper; the mapper
        // casts each item to AnalysisDatatypeItem and adds the local receive time.
        await foreach (StampedAnalysisDatatypeItem stampedDatatypeItem in
            AnalysisRetrievalHelperAsync<IAnalysisDatatypeItem, StampedAnalysisDatatypeItem>(token => RetrieveItemsAsync(id,
                                                                      datatypeType,
                                                                      clientAppId: ClientAppId,
                                                                      itemId,
                                                                      fromTime: fromTime,
                                                                      toTime: toTime,
                                                                      token),
                                             item => new StampedAnalysisDatatypeItem((AnalysisDatatypeItem)item, DateTimeOffset.Now),
                                             ct))
        {
            yield return stampedDatatypeItem;
        }
    }

    /// <summary>
    /// Retrieves the custom alert requests for the alert datatype <typeparamref name="T"/>, with the
    /// parameters converted to <typeparamref name="TParam"/>.
    /// </summary>
    async IAsyncEnumerable<CustomAlertRequest<TParam>> RetrieveCustomAlertRequestsAsync<T, TParam>(ItemId itemId,
        [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
        where TParam : IAlertParameters
    {
        // Runs on first enumeration, like the type check below it.
        await EnsureReadinessAsync(ct);

        (DatatypeId datatypeId, MessageParser<T> _) = GetIdAndParser<T>();
        // check that the metadata Type for TParam is correct
        Type paramType = new T().Metadata.AlertParametersType;
        // This is exact type equality: a TParam that only derives from or implements the
        // metadata's parameter type is still rejected.
        if (typeof(TParam) != paramType)
        {
            throw new ArgumentException($"Cannot register parameters of type {typeof(TParam).Name} for alert type {typeof(T).Name}");
        }

        await foreach (CustomAlertRequestData request in RequestHandler.RetrieveCustomAlertRequestsAsync(ClientAppId,
            datatypeId,
            itemId,
            ct))
        {
            // Each request gets its own delegate, built from the datatype, the item and this
            // enumeration's token.
            var cancelDelegate = CreateCancelRequestDelegate(datatypeId, itemId, ct);
            // deserialize params to correct type
            var alertParams = ConvertStringToParams<TParam>(request.ParametersString);
            // create new CustomAlertRequestData with TParam
            var requestData = CustomAlertRequestData.Create(request.ClientAppId,
                                                            request.DatatypeId,
                                                            request.ItemId,
                                                            alertParams,
                                                            request.RequestId,
                                                            request.Received,
                                                            request.Duration
            );
            // The rebuilt data keeps every field of the stored request and swaps only the raw
            // parameter string for the typed alertParams.
            yield return new CustomAlertRequest<TParam>(requestData, cancelDelegate);
        }
    }
}
