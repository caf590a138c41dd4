/*
 * Streams analysis and alert results for one item. Each method first waits for the SDK to be
 * ready, then resolves the request id from the datatype, and passes the request handler the client
 * app id and the local midnight of the requested date. It then wraps each returned item with its
 * datatype or its default alert parameters. Weekly analysis is streamed as it arrives, while daily
 * alerts are fully awaited before the first item is yielded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Exceptions;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.BaseClientSdk;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Metadata;
using Google.Protobuf;

namespace Torritix.TechHub.Client.Analytics;

/// <summary>
///   An SDK for the collection of analytics data.
/// </summary>
public sealed partial class AnalyticsClientSdk : BaseClientSdk<IClientRequestHandler>, IAnalyticsClientSdk
{
    #region IAnalyticsClientSdk Members

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAnalysisDatatypeItem> RunWeeklyAnalysisAsync(Type type, ItemId itemId, DateOnly firstDayOfWeek, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);

        var (id, _) = GetIdAndParser(type);
        Log.Trace($"{nameof(RunWeeklyAnalysisAsync)}: running analysis {id}.");
        // The UTC offset is taken from the current moment, not from the week's first day.
        IAsyncEnumerable<IAnalysisDatatypeItem> filteredItemsAsync = RequestHandler.RunWeeklyAnalysisAsync(ClientAppId, id, itemId, firstDayOfWeek.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset()), ct);
        await foreach (var item in filteredItemsAsync)
        {
            // Cancellation is checked between items as well, so the caller can stop consuming even
            // while the handler's stream keeps producing.
            ct.ThrowIfCancellationRequested();
            yield return new StampedAnalysisDatatypeItem(item, type);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAlertDatatypeItem<T, TParam>> GetDailyAlertItemsAsync<T, TParam>(ItemId itemId, DateOnly alertDate, [EnumeratorCancellation] CancellationToken ct)
        where T : class, IMetadataProvider<AlertDatatypeMetadata>, IMessage<T>, new()
        where TParam : IAlertParameters
    {
        await EnsureReadinessAsync(ct);

        var (id, _) = GetIdAndParser<T>();
        // The offset comes from a DateTimeOffset built at the alert date's midnight with local
        // time, so it is the offset in effect on that date.
        IEnumerable<IAlertDatatypeItem> filteredItems = await RequestHandler.RunDefaultDailyAlertAsync(ClientAppId, id, itemId, alertDate.ToLocalMidnight(new DateTimeOffset(alertDate.ToDateTime(TimeOnly.MinValue)).GetLocalUtcOffset()), ct);
        foreach (var item in filteredItems)
        {
            ct.ThrowIfCancellationRequested();
            // A fresh T is built for every item to read its defaults, and the cast throws if those
            // defaults are not a TParam.
            yield return new StampedAlertDatatypeItem<T, TParam>(item, (TParam)new T().Metadata.DefaultAlertParameters);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<StampedAlertDatatypeItem> GetDailyAlertItemsAsync(Type type, ItemId itemId, DateOnly alertDate, [EnumeratorCancellation] CancellationToken ct)
    {
        await EnsureReadinessAsync(ct);

        var (id, _) = GetIdAndParser(type);
        // Read once before the loop; this throws if the type has no parameterless constructor or
        // does not provide alert metadata.
        var alertDefaultParameters = ((IMetadataProvider<IAlertDatatypeMetadata>)Activator.CreateInstance(type)!).Metadata.DefaultAlertParameters;
        IEnumerable<IAlertDatatypeItem> filteredItems = await RequestHandler.RunDefaultDailyAlertAsync(ClientAppId, id, itemId, alertDate.ToLocalMidnight(new DateTimeOffset(alertDate.ToDateTime(TimeOnly.MinValue)).GetLocalUtcOffset()), ct);
        foreach (var item in filteredItems)
        {
            ct.ThrowIfCancellationRequested();
            yield return new StampedAlertDatatypeItem(item, alertDefaultParameters, type);
        }
    }

    #endregion
}
