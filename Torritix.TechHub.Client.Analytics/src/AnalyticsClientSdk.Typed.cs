using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.Diagnostics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Enums;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// Client SDK Implementation for TechHub; supports both typed and untyped APIs
/// as much as possible
/// </summary>
public sealed partial class AnalyticsClientSdk
{

    /// <summary>
    /// Method to retrieve a datatype for analysis
    /// </summary>
    /// <typeparam name="T">Protobuf datatype</typeparam>
    /// <param name="analysisDate">Only retrieve analysis datatypes after this datetime</param>
    /// <param name="itemId">Item ID for which to retrieve analysis datatypes</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>IAsyncEnumerable of stamped items of a datatype implementing IMetadataProvider</returns>
    public async ValueTask<IAsyncEnumerable<StampedAnalysisDatatypeItem<T>>>
        GetAnalysisDatatypesAsync<T>(DateTimeOffset analysisDate, ItemId? itemId,
            CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);

        return GetAnalysisDatatypesSync<T>(itemId, analysisDate, ct);
    }

    /// <summary>
    /// This is public and can be enumerated directly, so it repeats the readiness check and parses
    /// each item into T.
    /// </summary>
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem<T>> GetAnalysisDatatypesSync<T>(
        ItemId? itemId,
        DateTimeOffset analysisDate,
        [EnumeratorCancellation] CancellationToken ct = default)
        where T : class, IMessage<T>, IMetadataProvider<IAnalysisDatatypeMetadata>, new()
    {
        await EnsureReadinessAsync(ct);

        var (id, parser) = GetIdAndParser<T>();

        await foreach (var item in AnalysisRetrievalHelperAsync(
                       token => RequestHandler.GetAnalysisDatatypesAsync(id, analysisDate, itemId, token),
                       item =>
                       {
                           // The parsed datatype is thrown away; the stamped item is built from
                           // the raw item, so a successful parse only decides whether the item is
                           // kept.
                           var (success, datatype) = item.TryParseDatatype(parser);
                           // Returning null marks an item that failed to parse; the yielded type
                           // is non-nullable, so AnalysisRetrievalHelperAsync must drop these
                           // nulls before they reach the caller.
                           return success ? new StampedAnalysisDatatypeItem<T>(item) : null;
                       },
                       ct))
        {
            yield return item;
        }
    }
}
