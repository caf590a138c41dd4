/*
 * Exposes the analytics metadata and stamped-alert queries as async streams on the client SDK.
 * Each method is an async iterator, so nothing runs until the caller starts enumerating, and each
 * first awaits EnsureReadinessAsync before touching any request source. The three metadata methods
 * fetch a whole collection from RequestHandler in one await and then yield its items one by one.
 * The stamped-alert method instead builds a request for the datatype of T and relays messages as
 * that request produces them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Analytics.Sdk;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Platform.Common.MessageProcessor.MessageProtocol;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using DatatypeId = Torritix.TechHub.Sdk.Common.Identifiers.DatatypeId;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// The analytic client SDK.
///
/// This SDK supports interactions with TechHub's Data Collection Function (DCF).
///
/// This SDK should be referenced throughout your project and is used to communicate with the DCF.
///
/// You may create a single instance of this class and use it throughout your application, whether that's a
/// client side application or part of ASP.NET DI.
///
/// The Analytics Client SDK may
/// * Get data from [DCF Service / data store]
/// </summary>
[PluginRequires(Id = "{e42712de-b325-4513-961f-46d454d00e43}", Version = "3.0.11.8146", AllowDynamicResolving = true)]
[DependencyKnownTypes(typeof(IClientRequestHandler))]
[DtpPlugin("{30adf183-867b-4b30-8f61-691678321076}", "DTP Analytic Client SDK", "DTP Analytics Software Development Kit")]
[DtpPublisher]
#pragma warning disable CS0618 // Type or member is obsolete
[Obsolete("Please use the IAnalyticsClientSdk interface instead of the AnalyticsClientSdk class", false)]
public sealed partial class AnalyticsClientSdk
    : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
#pragma warning restore CS0618 // Type or member is obsolete
{

    /// <inheritdoc />
    [SuppressMessage("Maintainability", "CA1510:Use ArgumentNullException throw helper", Justification = "Throw helper isn't available.")]
    public async IAsyncEnumerable<IAlertDatatypeMetadata> GetAlertDatatypeMetadataAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Readiness is awaited before RequestHandler is used; if it throws, the exception surfaces
        // on the caller's first MoveNextAsync.
        await EnsureReadinessAsync(cancellationToken);

        // The handler call returns the full result set before anything is yielded, so the token
        // only reaches the readiness wait and this fetch; the loop that follows does not check it
        // again.
        foreach (var metadata in await RequestHandler.GetAllAlertDatatypeMetadataAsync(cancellationToken))
        {
            yield return metadata;
        }
    }

    /// <inheritdoc />
    [SuppressMessage("Maintainability", "CA1510:Use ArgumentNullException throw helper", Justification = "Throw helper isn't available.")]
    public async IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisDatatypeMetadataAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await EnsureReadinessAsync(cancellationToken);

        // Same pattern as the alert metadata stream, fetching all analysis datatype metadata in a
        // single awaited call.
        foreach (var metadata in await RequestHandler.GetAllAnalysisDatatypeMetadataAsync(cancellationToken))
        {
            yield return metadata;
        }
    }

    /// <inheritdoc />
    [SuppressMessage("Maintainability", "CA1510:Use ArgumentNullException throw helper", Justification = "Throw helper isn't available.")]
    public async IAsyncEnumerable<IAnalysisDatatypeMetadata> GetAnalysisDatatypeMetadataByCommodityAsync(
        CommodityType commodityType,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await EnsureReadinessAsync(cancellationToken);

        // The commodity type is passed to the handler unchanged, and no filtering happens here;
        // whatever the handler returns for it is streamed as is.
        foreach (var metadata in await RequestHandler.GetAnalysisDatatypeMetadataByCommodityAsync(commodityType, cancellationToken))
        {
            yield return metadata;
        }
    }

    /// <inheritdoc />
    [SuppressMessage("Maintainability", "CA1510:Use ArgumentNullException throw helper", Justification = "Throw helper isn't available.")]
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> GetStampedAlertDatatypeItemsAsync<T, TParam>(
        ItemId itemId,
        DateTimeOffset fromTime,
        DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);

        // Only the Id from GetIdAndParser<T>() is used to pick the datatype. The time window is
        // passed through as given, with no check here that fromTime precedes toTime.
        var request = new StampedAlertRequestReceive<T, TParam>(
            id: GetIdAndParser<T>().Id,
            fromTime: fromTime,
            toTime: toTime,
            itemId: itemId,
            ct: ct);

        // Unlike the metadata methods, results are relayed one at a time as ProcessMessages
        // produces them rather than after a full fetch. Cancellation reaches the request through
        // the ct given to its constructor, not through WithCancellation.
        await foreach (var message in request.ProcessMessages())
        {
            yield return message;
        }
    }
}
