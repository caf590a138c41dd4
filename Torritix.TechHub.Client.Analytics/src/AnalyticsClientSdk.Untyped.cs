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
using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
/// Client SDK Implementation for Analytics; supports both typed and untyped APIs
/// as much as possible
/// </summary>
public sealed partial class AnalyticsClientSdk
{
    /// <summary>
    /// Untyped version of
    /// <see cref="IAnalyticsClientSdk.GetAlertDatatypesAsync{T,TParam}"/>
    /// </summary>
    /// <param name="itemId">If not null, use as the itemId</param>
    /// <param name="fromTime">The beginning of the time window for which to receive alert datatypes</param>
    /// <param name="toTime">The end of the time window for which to receive alert datatypes</param>
    /// <param name="parameter">Parameter for which to query alert datatypes</param>
    /// <param name="ct">CancellationToken</param>
    /// <returns>An IAsyncEnumerable of datatype items</returns>
    public async ValueTask<IAsyncEnumerable<StampedAlertDatatypeItem>>
        GetAlertDatatypesAsync(ItemId? itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
            IAlertParameters parameter, CancellationToken ct = default)
    {
        await EnsureReadinessAsync(ct);

        return GetAlertDatatypesSync(itemId, fromTime, toTime, parameter, ct);
    }

    /// <summary>
    /// Unlike the typed counterpart, this iterator does not check readiness itself; it is private
    /// and is only reached through GetAlertDatatypesAsync, which has already awaited it.
    /// </summary>
    private async IAsyncEnumerable<StampedAlertDatatypeItem>
        GetAlertDatatypesSync(ItemId? itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
            IAlertParameters parameter, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // The untyped path serializes through JsonSerialization rather than JsonConvert, so the
        // parameter JSON here may differ from what the typed overload produces for the same value.
        var paramJson = JsonSerialization.ToDynamicJson(parameter);

        // DatatypeId.Unknown is passed because no datatype is known here, and items come back
        // unparsed and are never filtered.
        foreach (var item in await SyncAlertRetrievalHelperAsync(itemId, DatatypeId.Unknown,
                     fromTime, toTime, parameter, ct))
        {
            yield return new StampedAlertDatatypeItem(item, paramJson);
        }
    }

    /// <summary>
    /// Untyped version of <see cref="IAnalyticsClientSdk.GetAnalysisDatatypesAsync(Type,DateTimeOffset,Torritix.TechHub.Sdk.Common.Identifiers.ItemId?,System.Threading.CancellationToken)"/>
    /// </summary>
    /// <param name="type">Type for the datatype</param>
    /// <param name="analysisDate">Only retrieve analysis datatypes after this datetime</param>
    /// <param name="itemId">Item ID for which to retrieve</param>
    /// <param name="ct">CancellationToken</param>
    public async ValueTask<IAsyncEnumerable<StampedAnalysisDatatypeItem>> GetAnalysisDatatypesAsync(Type type,
        DateTimeOffset analysisDate,
        ItemId? itemId, CancellationToken ct = default)
    {
        await EnsureReadinessAsync(ct);
        
        return GetAnalysisDatatypesSync(type, analysisDate, itemId, ct);
    }
    
    /// <summary>
    /// Readiness is checked again inside the iterator because the returned sequence may be
    /// enumerated well after GetAnalysisDatatypesAsync completed.
    /// </summary>
    private async IAsyncEnumerable<StampedAnalysisDatatypeItem> GetAnalysisDatatypesSync(Type datatypeType, DateTimeOffset analysisDate, ItemId? itemId,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        await EnsureReadinessAsync(ct);

        // Only the id is used here; the parser is ignored because the untyped items wrap the raw
        // result without parsing it.
        var (id, parser) = GetIdAndParser(datatypeType);

        // Every retrieved item is wrapped as-is, so no item is ever dropped in this untyped path.
        await foreach (var item in AnalysisRetrievalHelperAsync(
                           token => RequestHandler.GetAnalysisDatatypesAsync(id, analysisDate, itemId, token),
                           item => new StampedAnalysisDatatypeItem(item), ct))
        {
            yield return item;
        }
    }
}
