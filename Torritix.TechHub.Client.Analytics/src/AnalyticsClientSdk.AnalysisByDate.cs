/*
 * Streams the analysis items for one item at a given analysis date, in two forms. The generic
 * overload wraps each result as a stamped item typed by T, and the Type-based overload passes the
 * datatype Type along with each item. Both first await EnsureReadinessAsync and resolve a datatype
 * id. They then hand AnalysisRetrievalHelperAsync a request delegate, which takes the helper's
 * token, and a wrapping delegate, and yield each wrapped item as the helper produces it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Torritix.TechHub.Analytics.Metadata;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Metadata.Interfaces;
using Google.Protobuf;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Client.Analytics;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Interfaces;

namespace Torritix.TechHub.Client.Analytics;

public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <summary>
    /// As an async iterator, nothing here runs, including the readiness check, until the caller
    /// starts enumerating. EnumeratorCancellation merges a token passed through WithCancellation
    /// into ct.
    /// </summary>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> GetAnalysisAsync<T>(ItemId itemId,
                                                                                    DateTimeOffset analysisDate,
                                                                                    [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);
        // Only the id half of the tuple is used; the parser is discarded and each item is wrapped
        // by the constructor below instead.
        var (id, _) = GetIdAndParser<T>();

        await foreach (var stamped in AnalysisRetrievalHelperAsync<IAnalysisDatatypeItem, StampedAnalysisDatatypeItem<T>>(
                           token => RequestHandler.GetAnalysisItemsAsync(id, itemId, analysisDate, token),
                           item => new StampedAnalysisDatatypeItem<T>(item),
                           ct))
        {
            // Items are yielded one at a time, so the caller sees results as the helper streams
            // them rather than after the full set.
            yield return stamped;
        }
    }

    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> GetAnalysisAsync(ItemId itemId,
                                                                              DateTimeOffset analysisDate,
                                                                              Type datatypeType,
                                                                              [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);
        // Same resolution as the generic overload, but driven by a runtime Type, so the caller
        // chooses the datatype without a compile-time parameter.
        var (id, _) = GetIdAndParser(datatypeType);

        await foreach (var stamped in AnalysisRetrievalHelperAsync<IAnalysisDatatypeItem, StampedAnalysisDatatypeItem>(
                           token => RequestHandler.GetAnalysisItemsAsync(id, itemId, analysisDate, token),
                           item => new StampedAnalysisDatatypeItem(item, datatypeType),
                           ct))
        {
            yield return stamped;
        }
    }
}
