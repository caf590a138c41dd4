/*
 * Streams analysis and alert datatype items for one item as async sequences. Every method first
 * awaits EnsureReadinessAsync, gets the datatype identifier from GetIdAndParser, opens a stream
 * through StreamingChannelManager using that identifier and the item id, and wraps each received
 * item together with its stamp. The non-generic alert overload takes the datatype as a runtime
 * Type and reads its parameter type from that type's metadata.
 */
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Components.DiagnosticCommands;
using Torritix.Client.Framework.Common.Diagnostics;
using Torritix.GalveVex.Analytics;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.Configuration;
using Torritix.GalveVex.Common.DtpStreaming;
using Torritix.GalveVex.Common.Requests.Analytics;
using Torritix.GalveVex.Metadata;
using Torritix.GalveVex.Metadata.Interfaces;
using Torritix.GalveVex.Sdk.BaseClientSdk;
using Torritix.GalveVex.Sdk.Common.Builders;
using Torritix.GalveVex.Sdk.Common.Extensions;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.Streaming;
using Google.Protobuf;
using Torritix.GalveVex.Client.Analytics.Diagnostics.Internals;
using Torritix.GalveVex.Sdk.Metadata;
using PluginId = Torritix.GalveVex.Sdk.Common.Identifiers.PluginId;


namespace Torritix.GalveVex.Client.Analytics;

public sealed partial class AnalyticsClientSdk
    : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <summary>
    /// As an async iterator, nothing here runs until the caller starts enumerating. The
    /// EnumeratorCancellation attribute links ct with any token the consumer passes to
    /// WithCancellation.
    /// </summary>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> GetAnalysisDataAsync<T>(
        ItemId itemId,
        DateTimeOffset analysisDate,
        [EnumeratorCancellation] CancellationToken ct = default)

        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
    {
        // Readiness is awaited before the stream is opened, so the channel is only started once
        // the client is ready.
        await EnsureReadinessAsync(ct).ConfigureAwait(false);
        var datatypeIdAndParser = GetIdAndParser<T>();

        var source = StreamingChannelManager.BeginStreamingGetAnalysisData(
            datatypeIdAndParser.Item1,
            itemId);

        // Passing ct to the source lets cancellation stop the underlying stream as well as this
        // loop.
        await foreach (var streamingChannelItem in
                       source.WithCancellation(ct).ConfigureAwait(false))
        {
            yield return new StampedAnalysisDatatypeItem<T>(
                streamingChannelItem.Item,
                streamingChannelItem.Stamp);
        }
    }

    /// <summary>
    /// Works the same way as the analysis method. TParam is carried only in the result type, to
    /// label the parameters each item uses.
    /// </summary>
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>>
        GetAlertDataAsync<T, TParam>(
            ItemId itemId,
            DateTimeOffset alertDate,
            [EnumeratorCancellation] CancellationToken ct = default)

        where T : class, IMessage<T>, IMetadataProvider<IAlertDatatypeMetadata>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct).ConfigureAwait(false);
        var datatypeIdAndParser = GetIdAndParser<T>();

        var source = StreamingChannelManager.BeginStreamingGetAlertData(
            datatypeIdAndParser.Item1,
            itemId);

        await foreach (var streamingChannelItem in
                       source.WithCancellation(ct).ConfigureAwait(false))
        {
            yield return new StampedAlertDatatypeItem<T, TParam>(
                streamingChannelItem.Item,
                streamingChannelItem.Stamp);
        }
    }

    public async IAsyncEnumerable<StampedAlertDatatypeItem> GetAlertDataAsync(
        ItemId itemId,
        DateTimeOffset alertDate,
        Type datatypeType,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        await EnsureReadinessAsync(ct).ConfigureAwait(false);

        var datatypeIdAndParser = GetIdAndParser(datatypeType);

        // The type is instantiated here only to read its metadata. This needs a parameterless
        // constructor and an implementation of IMetadataProvider<IAlertDatatypeMetadata>;
        // otherwise the call throws before any streaming starts.
        var paramsType = ((IMetadataProvider<IAlertDatatypeMetadata>)Activator
            .CreateInstance(datatypeType)!).Metadata.AlertParametersType;

        var source = StreamingChannelManager.BeginStreamingGetAlertData(
            datatypeIdAndParser.Item1,
            itemId);

        await foreach (var streamingChannelItem in
                       source.WithCancellation(ct).ConfigureAwait(false))
        {
            // The parameter type is resolved once before the loop and attached to every item.
            yield return new StampedAlertDatatypeItem(
                streamingChannelItem.Item,
                streamingChannelItem.Stamp,
                paramsType);
        }
    }
}
