/*
 * Runs and fetches analyses for registered client apps in the same way as the alert methods. Each
 * call validates executor status and registration, looks up each (datatype id, item id) pair in
 * the static analysis-type map, calls the client request handler and wraps each returned item with
 * its resolved type. Unknown ids and handler failures for a pair are logged and skipped, so one
 * bad pair does not fail the whole call. Analysis items have no parameter string, so the wrappers
 * hold only the type and the item. The FilterOutEmptyAsync overload here takes plain items and
 * also logs the caller's name.
 */
namespace Torritix.RENLABEX.Orchestration;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.TechHub.Analytics;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

public partial class AnalyticsExecutor
{
    /// <summary>
    /// Fills the analysis map only once, under its own lock, the same way as the alert map, using
    /// DatatypeIdMapper.GetAnalysisDatatypes. A duplicate id throws DtpException.
    /// </summary>
    private static void InitAllAnalysisDatatypeIdToTypeDictionary()
    {
        lock (_analyticDatatypeIdToTypeMap)
        {
            if (_analyticDatatypeIdToTypeMap.Any())
            {
                return;
            }

            foreach (var type in DatatypeIdMapper.GetAnalysisDatatypes())
            {
                var id = DatatypeIdMapper.GetDatatypeId(type);

                if (!_analyticDatatypeIdToTypeMap.TryAdd(id, type))
                {
                    throw new DtpException($"Datatype id [{id}] of {type.Name} is duplicated");
                }
            }
        }
    }

    /// <summary>
    /// Reads under the same lock the initializer takes. It returns false for any id that is not an
    /// analysis datatype.
    /// </summary>
    private static bool GetAnalysisDatatypeByDatatypeId(DatatypeId datatypeId, out Type type)
    {
        lock (_analyticDatatypeIdToTypeMap)
        {
            return _analyticDatatypeIdToTypeMap.TryGetValue(datatypeId, out type);
        }
    }

    /// <inheritdoc />
    public async Task<IEnumerable<AnalysisDatatypeWithItem>> RunDailyAnalysisAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateOnly date, CancellationToken ct)
    {
        // Status and registration are checked before anything else, so an unregistered app gets
        // ExecutorNotInitializedException even for an empty list.
        await ValidateStatusAsync(nameof(this.RunDailyAnalysisAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AnalysisDatatypeWithItem>();
        }

        var result = new List<AnalysisDatatypeWithItem>();

        // Local midnight
        var at = date.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset());

        // One midnight instant, built with the UTC offset of DateTimeOffset.Now, is shared by
        // every pair in the call.
        foreach (var (datatypeId, itemId) in datatypeIdWithItemId)
        {
            if (!GetAnalysisDatatypeByDatatypeId(datatypeId, out var type))
            {
                this._log?.Error($"{nameof(this.RunDailyAnalysisAsync)}: {datatypeId} not found in the analysis datatype.");
                continue;
            }

            // The handler returns an async stream, and ToListAsync(ct) buffers it inside the try.
            // Errors raised while streaming are therefore also logged and turned into null. Unlike
            // the retrieve methods, this path does not drop empty items.
            async Task<IEnumerable<IAnalysisDatatypeItem>?> runDailyAnalysisAsync()
            {
                try
                {
                    this._log?.Debug($"{nameof(this.RunDailyAnalysisAsync)}: running {nameof(IClientRequestHandler.RunCustomAnalysisAsync)} {datatypeId}.");
                    return await this.RequestHandler
                                     .RunDailyAnalysisAsync(clientAppId, datatypeId, itemId, at, ct)
                                     .ToListAsync(ct)
                                     .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this._log?.Error(ex, $"{nameof(this.RunDailyAnalysisAsync)}: Exception during execution of the {datatypeId} daily analysis at ({at}).");
                }

                return null;
            }

            var analyses = await runDailyAnalysisAsync()
                                 .ConfigureAwait(false);

            if (analyses != null && analyses.Any())
            {
                // Items keep the order in which the handler streamed them and are appended after
                // those of earlier pairs.
                result.AddRange(analyses.Select(item => new AnalysisDatatypeWithItem(type, item)));
            }
        }

        return result;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<AnalysisDatatypeWithItem>> RetrieveHistoricalClientAnalysisDataAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.RetrieveHistoricalClientAnalysisDataAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AnalysisDatatypeWithItem>();
        }

        var result = new List<AnalysisDatatypeWithItem>();

        foreach (var x in datatypeIdWithItemId)
        {
            if (!GetAnalysisDatatypeByDatatypeId(x.Item1, out var type))
            {
                this._log?.Error($"{nameof(this.RetrieveHistoricalClientAnalysisDataAsync)}: {x.Item1} not found in the analysis datatype.");
                continue;
            }

            // A null from a logged failure and an empty list after filtering both leave result
            // unchanged for this pair.
            var analyses = await RetrieveClientAnalysisDataAsync(clientAppId, x.Item1, x.Item2, fromTime, toTime, ct, nameof(this.RetrieveHistoricalClientAnalysisDataAsync))
                                 .ConfigureAwait(false);

            if (analyses != null && analyses.Any())
            {
                result.AddRange(analyses.Select(item => new AnalysisDatatypeWithItem(type, item)));
            }
        }

        return result;
    }

    /// <summary>
    /// callerMemberName is passed on to FilterOutEmptyAsync explicitly. Without it, that method's
    /// own [CallerMemberName] default would record RetrieveClientAnalysisDataAsync instead of the
    /// public method that started the request.
    /// </summary>
    internal async Task<IEnumerable<IAnalysisDatatypeItem>?> RetrieveClientAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct, [CallerMemberName] string callerMemberName = "")
    {
        try
        {
            this._log?.Debug($"{nameof(this.RetrieveClientAnalysisDataAsync)}: running {nameof(IClientRequestHandler.RetrieveClientAnalysisDataAsync)} {datatypeId}.");

            var results = this.RequestHandler.RetrieveClientAnalysisDataAsync(clientAppId, datatypeId, itemId, fromTime, toTime, ct);

            return await this.FilterOutEmptyAsync(results, ct, callerMemberName)
                             .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.RetrieveClientAnalysisDataAsync)}: Exception during execution of the {datatypeId} analysis. Called by {callerMemberName}");
        }

        return null;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<AnalysisDatatypeWithItem>> RetrieveHistoricalAnalysisDataAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.RetrieveHistoricalAnalysisDataAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AnalysisDatatypeWithItem>();
        }

        var result = new List<AnalysisDatatypeWithItem>();

        foreach (var x in datatypeIdWithItemId)
        {
            if (!GetAnalysisDatatypeByDatatypeId(x.Item1, out var type))
            {
                this._log?.Error($"{nameof(this.RetrieveHistoricalAnalysisDataAsync)}: {x.Item1} not found in the analysis datatype.");
                continue;
            }

            // Same as the client variant, except that it calls RetrieveAnalysisDataAsync, which
            // queries the handler's RetrieveAnalysisDataAsync.
            var analyses = await RetrieveAnalysisDataAsync(clientAppId, x.Item1, x.Item2, fromTime, toTime, ct, nameof(this.RetrieveHistoricalAnalysisDataAsync))
                                 .ConfigureAwait(false);

            if (analyses != null && analyses.Any())
            {
                result.AddRange(analyses.Select(item => new AnalysisDatatypeWithItem(type, item)));
            }
        }

        return result;
    }

    /// <summary>
    /// Mirrors RetrieveClientAnalysisDataAsync but uses the handler's RetrieveAnalysisDataAsync. It
    /// returns null on failure in the same way.
    /// </summary>
    internal async Task<IEnumerable<IAnalysisDatatypeItem>?> RetrieveAnalysisDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct, [CallerMemberName] string callerMemberName = "")
    {
        try
        {
            this._log?.Debug($"{nameof(this.RetrieveAnalysisDataAsync)}: running {nameof(IClientRequestHandler.RetrieveAnalysisDataAsync)} {datatypeId}.");

            var results = this.RequestHandler.RetrieveAnalysisDataAsync(clientAppId, datatypeId, itemId, fromTime, toTime, ct);

            return await this.FilterOutEmptyAsync(results, ct, callerMemberName)
                             .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.RetrieveAnalysisDataAsync)}: Exception during execution of the {datatypeId} analysis. Called by {callerMemberName}");
        }

        return null;
    }

    /// <summary>
    /// The overload is chosen by element type: this one takes analysis items, while the alert
    /// overload takes (item, parameter) tuples. The token is checked before and during enumeration.
    /// A cancellation surfaces as OperationCanceledException in the calling Retrieve method's
    /// catch, which logs it and returns null.
    /// </summary>
    private async Task<IEnumerable<IAnalysisDatatypeItem>?> FilterOutEmptyAsync(IAsyncEnumerable<IAnalysisDatatypeItem> analysisDatatypeItems, CancellationToken ct, [CallerMemberName] string callerMemberName = "")
    {
        ct.ThrowIfCancellationRequested();

        var result = new List<IAnalysisDatatypeItem>();

        await foreach (var x in analysisDatatypeItems.ConfigureAwait(false))
        {
            ct.ThrowIfCancellationRequested();

            if (x.IsEmpty())
            {
                // The item id appears in the log only when it is not the all-items id.
                var itemSuffix = x.ItemId.IsAll ? "" : $", item \"{x.ItemId}\"";

                this._log?.Verbose($"{nameof(this.FilterOutEmptyAsync)}: empty Analysis datatype{itemSuffix}. PluginId is {x.PluginId}. Called by {callerMemberName}");

                continue;
            }

            result.Add(x);
        }

        return result;
    }
}
