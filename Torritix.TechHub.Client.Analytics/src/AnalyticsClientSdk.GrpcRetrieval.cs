using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.GrpcExtensions;
using Torritix.Client.Framework.Common.Logging;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// Software Development Kit for the DTP Analytics Client Plugin.
/// </summary>
/// <remarks>
/// <para>
/// This package provides an SDK for the DTP Analytics Client Plugin, enabling developers to interact
/// with the DTP Client Analytics Client Plugin in their DTP applications. The Analytics plugin leverages a TechHub
/// services to provide performance analytics for the DTP platform.  It handles performance events sent from DTP
/// applications and, using machine learning, identifies anomalies that could indicate hardware or software
/// issues or describe a device's trend over time.  When anomalies are detected, this plugin requests
/// the appropriate applications to write logs for analysis.
/// </para>
/// <para>
/// Applications can also subscribe to the analytics plugin for SendDTPPerfFinding notifications to identify
/// anomalies and details as identified. Applications can also query historical items by requesting events
/// within a specific timeframe.
/// </para>
/// <para>
/// Key features include:
/// <list type="bullet">
/// <item><description>Performance analytics for DTP platform monitoring.</description></item>
/// <item><description>Real-time performance analysis using analytics and remote TechHub services.</description></item>
/// <item><description>Anomaly detection for hardware, software and device trend issues.</description></item>
/// <item><description>Historical performance data analysis for trends.</description></item>
/// <item><description>Automated log writing for identified issues.</description></item>
/// </list>
/// </para>
/// <para>Applications utilizing the DTP Analytics Client SDK feature to manage device specific capabilities
/// and perform tasks related to those capabilities.</para>
/// </remarks>
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <summary>
    /// Retrieves the alert data items of type <typeparamref name="T"/> recorded between the specified times
    /// and returns each with its parameters as a <see cref="StampedAlertDatatypeItem{T, TParam}"/>.
    /// </summary>
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> AlertRetrievalHelperAsync<T,TParam>(
        ItemId? itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
        [EnumeratorCancellation] CancellationToken ct) 
        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam: IAlertParameters
    {
        // Readiness is awaited first, so neither the id lookup nor the request runs before the
        // service is ready, and both wait until enumeration begins.
        await EnsureReadinessAsync(ct);

        (DatatypeId id, MessageParser<T> parser) = GetIdAndParser<T>();

        // Only id is sent in the request; the parser from GetIdAndParser is not used in this
        // method. Each item is wrapped together with its parameters, so the caller gets the data
        // and its parameters as a single stamped value.
        await foreach (var v in AlertRetrievalHelperAsync<IAlertDatatypeItem, TParam, StampedAlertDatatypeItem<T,TParam>>(
            token => Client!.GetAlertDatatypeAsync(new()
            {
                Id = id,
                ItemId = itemId,
                FromTime = fromTime,
                ToTime = toTime
            }, deadline: null, cancellationToken: token).ResponseStream,
            (data,param)=> new StampedAlertDatatypeItem<T,TParam>(data,param), ct
        ))
            yield return v;
    }

    /// <inheritdoc cref="IAnalyticsClientSdk.AnalyticsRetrievalHelperAsync(ItemId?, Type, DateTimeOffset, DateTimeOffset, CancellationToken)" />
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> AnalyticsRetrievalHelperAsync(
        ItemId? itemId,Type datatypeType, DateTimeOffset fromTime, DateTimeOffset toTime, 
        [EnumeratorCancellation] CancellationToken ct)
    {
        // Readiness is awaited before the datatype id is resolved or any call is made, so nothing
        // reaches the service before it is ready. Because this is an async iterator, the wait does
        // not start when the method is called but at the first MoveNextAsync on the returned
        // enumerator.
        await EnsureReadinessAsync(ct);

        (DatatypeId id, MessageParser parser) = GetIdAndParser(datatypeType);

        // The request is passed as a factory that receives its own token rather than as an open
        // stream, so the helper decides when the call starts and which token cancels it. No
        // deadline is set, so a call with no results yet runs until the service ends the stream or
        // ct is cancelled. Each item is wrapped in a StampedAnalysisDatatypeItem while the stream
        // is being read.
        await foreach (var v in AnalysisRetrievalHelperAsync<IAnalysisDatatypeItem, StampedAnalysisDatatypeItem>(
            token => Client!.GetAnalysisDatatypeAsync(new()
            {
                Id = id,
                ItemId = itemId,
                FromTime = fromTime,
                ToTime = toTime
            }, deadline: null, cancellationToken: token).ResponseStream,
            data => new StampedAnalysisDatatypeItem(data), ct
        )) 
            yield return v;
    }

}
