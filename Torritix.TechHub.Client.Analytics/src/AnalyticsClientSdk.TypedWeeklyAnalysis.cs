/*
 * Streams a weekly analysis for one item as typed results. It waits for the SDK to be ready,
 * resolves the datatype id from T, and asks the request handler to run the analysis from local
 * midnight of the given day. Each returned item is wrapped in a StampedAnalysisDatatypeItem<T> and
 * yielded as it arrives.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Analytics.ClientRequestHandler.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Client.Analytics;

public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> RunWeeklyAnalysisAsync<T>(ItemId itemId,
        DateOnly firstDayOfWeek, [EnumeratorCancellation] CancellationToken ct = default)
        where T : class, IMetadataProvider<AnalysisDatatypeMetadata>, Google.Protobuf.IMessage<T>, new()
    {
        await EnsureReadinessAsync(ct);

        // Only the datatype id is needed here, so the parser returned alongside it is discarded.
        var (datatypeId, _) = GetIdAndParser<T>();

        Log.Trace($"{nameof(RunWeeklyAnalysisAsync)}: running analysis {datatypeId}.");
        // The date becomes a DateTimeOffset at midnight, using the local UTC offset in effect now.
        var analysisItems = RequestHandler.RunWeeklyAnalysisAsync(ClientAppId, datatypeId, itemId,
            firstDayOfWeek.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset()), ct);
        // Await using disposes the handler's enumerator even when the consumer stops early or an
        // exception escapes.
        await using var analysisEnumerator = analysisItems.GetAsyncEnumerator();
        while (await analysisEnumerator.MoveNextAsync())
        {
            var item = analysisEnumerator.Current;
            // Cancellation is checked after each item arrives and before it is yielded, so an item
            // received after cancellation is dropped.
            ct.ThrowIfCancellationRequested();
            yield return new StampedAnalysisDatatypeItem<T>(item);
        }
    }
}
