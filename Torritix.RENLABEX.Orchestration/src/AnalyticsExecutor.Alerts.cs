/*
 * Runs, fetches and subscribes to alerts for registered client apps by passing each (datatype id,
 * item id) pair to the client request handler. Every public method first calls
 * ValidateStatusAsync. The batch methods then look up each datatype id in the static alert-type
 * map filled by InitAllAlertDatatypeIdToTypeDictionary, and log and skip ids that are not alert
 * datatypes. A handler failure for one pair is logged and that pair yields no items, while the
 * other pairs still run; results keep input order. Fetched streams pass through
 * FilterOutEmptyAsync, which drops empty items before each one is wrapped with its resolved type.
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

public partial class AnalyticsExecutor : IAnalyticsExecutor
{
    /// <summary>
    /// Fills the shared alert map only once. The constructor calls this for every instance, and the
    /// Any() check under the lock makes later calls return without touching the map. Each id comes
    /// from DatatypeIdMapper, and two types that map to the same id raise DtpException.
    /// </summary>
    private static void InitAllAlertDatatypeIdToTypeDictionary()
    {
        lock (_alertDatatypeIdToTypeMap)
        {
            if (_alertDatatypeIdToTypeMap.Any())
            {
                return;
            }

            foreach (var type in DatatypeIdMapper.GetAlertDatatypes())
            {
                var id = DatatypeIdMapper.GetDatatypeId(type);

                if (!_alertDatatypeIdToTypeMap.TryAdd(id, type))
                {
                    throw new DtpException($"Datatype id [{id}] of {type.Name} is duplicated");
                }
            }
        }
    }

    /// <summary>
    /// Reads take the same lock as the initializer because Dictionary does not support a read
    /// running alongside a write. It returns false for any id that is not an alert datatype.
    /// </summary>
    private static bool GetAlertDatatypeByDatatypeId(DatatypeId datatypeId, out Type type)
    {
        lock (_alertDatatypeIdToTypeMap)
        {
            return _alertDatatypeIdToTypeMap.TryGetValue(datatypeId, out type);
        }
    }

    /// <inheritdoc />
    public async Task<IEnumerable<AlertDatatypeWithItem>> RunCustomAlertAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset fromTime, DateTimeOffset toTime, IAlertParameters parameter, CancellationToken ct)
    {
        // Throws ExecutorNotInitializedException when the executor is not Available or clientAppId
        // is not registered. This runs before the empty-input check, so even an empty request
        // fails for an unregistered app.
        await ValidateStatusAsync(nameof(this.RunCustomAlertAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AlertDatatypeWithItem>();
        }

        var result = new List<AlertDatatypeWithItem>();

        // Pairs are handled one after another, and each is awaited before the next starts. A pair
        // listed twice is run twice, and its items appear twice in the result.
        foreach (var (datatypeId, itemId) in datatypeIdWithItemId)
        {
            if (!GetAlertDatatypeByDatatypeId(datatypeId, out var type))
            {
                this._log?.Error($"{nameof(this.RunCustomAlertAsync)}: {datatypeId} not found in the alert datatype.");
                continue;
            }

            // Wraps the handler call so that any exception, OperationCanceledException included,
            // is logged and turned into null. The loop then goes on with the next pair.
            async Task<IEnumerable<IAlertDatatypeItem>?> runCustomAlertAsync()
            {
                try
                {
                    this._log?.Debug($"{nameof(this.RunCustomAlertAsync)}: running {nameof(IClientRequestHandler.RunCustomAlertAsync)} {datatypeId}.");
                    return await this.RequestHandler.RunCustomAlertAsync(clientAppId, datatypeId, itemId, fromTime, toTime, parameter, ct)
                                   .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this._log?.Error(ex, $"{nameof(this.RunCustomAlertAsync)}: Exception during execution of the {datatypeId} alert.");
                }

                return null;
            }

            var alerts = await runCustomAlertAsync()
                               .ConfigureAwait(false);

            if (alerts != null && alerts.Any())
            {
                // Custom-run alerts have no parameter string, so each item is paired with
                // string.Empty. The retrieve methods pass the string the handler returns instead.
                result.AddRange(alerts.Select(item => new AlertDatatypeWithItem(type, item, string.Empty)));
            }
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<AlertDatatypeWithItem>> RunDefaultDailyAlertAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateOnly date, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.RunDefaultDailyAlertAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AlertDatatypeWithItem>();
        }

        var result = new List<AlertDatatypeWithItem>();

        // Local midnight
        var at = date.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset());

        // The midnight instant is computed once, before the loop, with the UTC offset taken from
        // DateTimeOffset.Now. Every pair in one call is therefore run for the same instant.
        foreach (var (datatypeId, itemId) in datatypeIdWithItemId)
        {
            if (!GetAlertDatatypeByDatatypeId(datatypeId, out var type))
            {
                this._log?.Error($"{nameof(this.RunDefaultDailyAlertAsync)}: {datatypeId} is not a known alert datatype.");
                continue;
            }

            async Task<IEnumerable<IAlertDatatypeItem>?> runDefaultDailyAlertAsync()
            {
                try
                {
                    this._log?.Debug($"{nameof(this.RunDefaultDailyAlertAsync)}: running {nameof(IClientRequestHandler.RunDefaultAlertAsync)} {datatypeId}.");
                    return await this.RequestHandler.RunDefaultDailyAlertAsync(clientAppId, datatypeId, itemId, at, ct)
                                   .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    this._log?.Error(ex, $"{nameof(this.RunDefaultDailyAlertAsync)}: Exception during execution of the {datatypeId} daily alert at ({at}).");
                }

                return null;
            }

            var alerts = await runDefaultDailyAlertAsync()
                               .ConfigureAwait(false);

            if (alerts != null && alerts.Any())
            {
                result.AddRange(alerts.Select(item => new AlertDatatypeWithItem(type, item, string.Empty)));
            }
        }

        return result;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<AlertDatatypeWithItem>> RetrieveHistoricalClientAlertDataAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.RetrieveHistoricalClientAlertDataAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AlertDatatypeWithItem>();
        }

        var result = new List<AlertDatatypeWithItem>();

        // Same loop as the run methods, but the handler returns stored alerts for the time range
        // together with their parameter strings.
        foreach (var x in datatypeIdWithItemId)
        {
            if (!GetAlertDatatypeByDatatypeId(x.Item1, out var type))
            {
                this._log?.Error($"{nameof(this.RetrieveHistoricalClientAlertDataAsync)}: {x.Item1} not found in the alert datatype.");
                continue;
            }

            // RetrieveClientAlertDataAsync returns null after a logged failure, or a list that may
            // be empty once empty items are filtered out. In both cases nothing is added for this
            // pair.
            var alerts = await RetrieveClientAlertDataAsync(clientAppId, x.Item1, x.Item2, fromTime, toTime, ct, nameof(this.RetrieveHistoricalClientAlertDataAsync))
                               .ConfigureAwait(false);

            if (alerts != null && alerts.Any())
            {
                result.AddRange(alerts.Select(item => new AlertDatatypeWithItem(type, item.Item1, item.Item2)));
            }
        }

        return result;
    }

    /// <summary>
    /// Starts the handler's stream and hands it to FilterOutEmptyAsync inside the same try.
    /// Failures raised while the stream is enumerated, and cancellation thrown by the filter, are
    /// therefore caught here as well. callerMemberName appears only in the error log, to show which
    /// public method made the request.
    /// </summary>
    internal async Task<IEnumerable<(IAlertDatatypeItem, string)>?> RetrieveClientAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct, [CallerMemberName] string callerMemberName = "")
    {
        try
        {
            this._log?.Debug($"{nameof(this.RetrieveClientAlertDataAsync)}: running {nameof(IClientRequestHandler.RetrieveClientAlertDataAsync)} {datatypeId}.");

            var results = this.RequestHandler.RetrieveClientAlertDataAsync(clientAppId, datatypeId, itemId, fromTime, toTime, ct);

            return await this.FilterOutEmptyAsync(results, ct)
                             .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.RetrieveClientAlertDataAsync)}: Exception during execution of the {datatypeId} alert. Called by {callerMemberName}");
        }

        return null;
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<AlertDatatypeWithItem>> RetrieveHistoricalAlertDataAsync(ClientAppId clientAppId, IEnumerable<(DatatypeId, ItemId)> datatypeIdWithItemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.RetrieveHistoricalAlertDataAsync), clientAppId)
                         .ConfigureAwait(false);

        if (!datatypeIdWithItemId.Any())
        {
            return Enumerable.Empty<AlertDatatypeWithItem>();
        }

        var result = new List<AlertDatatypeWithItem>();

        foreach (var x in datatypeIdWithItemId)
        {
            if (!GetAlertDatatypeByDatatypeId(x.Item1, out var type))
            {
                this._log?.Error($"{nameof(this.RetrieveHistoricalAlertDataAsync)}: {x.Item1} not found in the alert datatype.");
                continue;
            }

            // Differs from the client variant only in calling RetrieveAlertDataAsync, which
            // queries the handler's RetrieveAlertDataAsync.
            var alerts = await RetrieveAlertDataAsync(clientAppId, x.Item1, x.Item2, fromTime, toTime, ct, nameof(this.RetrieveHistoricalAlertDataAsync))
                               .ConfigureAwait(false);

            if (alerts != null && alerts.Any())
            {
                result.AddRange(alerts.Select(item => new AlertDatatypeWithItem(type, item.Item1, item.Item2)));
            }
        }

        return result;
    }

    /// <summary>
    /// Mirrors RetrieveClientAlertDataAsync but uses the handler's RetrieveAlertDataAsync. It
    /// returns null on failure in the same way.
    /// </summary>
    internal async Task<IEnumerable<(IAlertDatatypeItem, string)>?> RetrieveAlertDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, CancellationToken ct, [CallerMemberName] string callerMemberName = "")
    {
        try
        {
            this._log?.Debug($"{nameof(this.RetrieveAlertDataAsync)}: running {nameof(IClientRequestHandler.RetrieveAlertDataAsync)} {datatypeId}.");

            var results = this.RequestHandler.RetrieveAlertDataAsync(clientAppId, datatypeId, itemId, fromTime, toTime, ct);

            return await this.FilterOutEmptyAsync(results, ct)
                             .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.RetrieveAlertDataAsync)}: Exception during execution of the {datatypeId} alert.  Called by {callerMemberName}");
        }

        return null;
    }

    /// <inheritdoc/>
    public async Task SubscribeForDefaultAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<IAlertDatatypeItem> observer, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.SubscribeForDefaultAlertsAsync), clientAppId)
                         .ConfigureAwait(false);

        // An unknown datatype id is logged and the method returns normally. The caller gets no
        // exception, and the observer is not passed to the handler.
        if (!GetAlertDatatypeByDatatypeId(datatypeId, out _))
        {
            this._log?.Error($"{nameof(this.SubscribeForDefaultAlertsAsync)}: Can not subscribe to DatatypeID [{datatypeId}] because it is not an alert datatype.");
            return;
        }

        try
        {
            this._log?.Debug($"{nameof(this.SubscribeForDefaultAlertsAsync)}: running {nameof(IClientRequestHandler.SubscribeForDefaultAlertsAsync)} {datatypeId}.");
            await this.RequestHandler.SubscribeForDefaultAlertsAsync(clientAppId, datatypeId, itemId, observer, ct)
                      .ConfigureAwait(false);
        }
        catch (InvalidOperationException)
        {
            // The handler's InvalidOperationException is turned into
            // ExecutorAlreadySubscribeAlertException. Any other exception reaches the caller
            // unchanged.
            throw new ExecutorAlreadySubscribeAlertException($"An exception occurred in {nameof(this.SubscribeForDefaultAlertsAsync)}: [{datatypeId}] is already subscribed");
        }
    }

    /// <inheritdoc />
    public async Task UnsubscribeFromAlertsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
    {
        await ValidateStatusAsync(nameof(this.UnsubscribeFromAlertsAsync), clientAppId)
                         .ConfigureAwait(false);

        // No alert-datatype check is made here. Every handler exception is logged and swallowed,
        // so the method completes normally even when the handler fails.
        try
        {
            await this.RequestHandler.UnsubscribeFromAlertsAsync(clientAppId, datatypeId, itemId, ct)
                      .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this._log?.Error(ex, $"{nameof(this.UnsubscribeFromAlertsAsync)}: Exception during execution of the {datatypeId} alert.");
        }
    }

    /// <summary>
    /// Buffers the whole stream into a list, checking the token before it starts and before each
    /// element. A cancellation throws OperationCanceledException into the calling Retrieve method's
    /// catch. Items whose IsEmpty() is true are logged at Verbose level and dropped, and each kept
    /// item keeps its parameter string.
    /// </summary>
    private async Task<IEnumerable<(IAlertDatatypeItem, string)>?> FilterOutEmptyAsync(IAsyncEnumerable<(IAlertDatatypeItem, string)> datatypeItemWithParamsCollection, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        List<(IAlertDatatypeItem, string)> result = new List<(IAlertDatatypeItem, string)>();

        await foreach (var x in datatypeItemWithParamsCollection.ConfigureAwait(false))
        {
            ct.ThrowIfCancellationRequested();

            var datatypeItem = x.Item1;

            if (datatypeItem.IsEmpty())
            {
                // The item id is logged only when it is not the all-items id. For example, an item
                // A1 gives the message empty Alert datatype, item "A1", while an all-items id
                // leaves the suffix off.
                var itemSuffix = datatypeItem.ItemId.IsAll ? "" : $", item \"{datatypeItem.ItemId}\"";

                this._log?.Verbose($"{nameof(this.FilterOutEmptyAsync)}: empty Alert datatype{itemSuffix}. PluginId is {datatypeItem.PluginId}");

                continue;
            }

            result.Add(x);
        }

        return result;
    }
}
