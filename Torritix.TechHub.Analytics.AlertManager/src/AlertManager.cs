/*
 * Manages clients' custom realtime alert requests and their alert subscriptions for the analytics
 * alert plugin. Registration validates the datatype, moves it from Ready to Collecting, adds the
 * request to an in-memory map keyed by datatype and item, and can persist it to the analytics data
 * manager, undoing the in-memory add if persisting fails. Cancellation removes the request from
 * the data manager and from memory, stops its expiry watcher, and returns the datatype to Ready
 * once no item of that datatype holds a request. The map is shared by all these methods, and each
 * access to a key's list happens under a per-key lock from _customAlertRequestsAccess. Every
 * public method first waits for notification support to start, then delegates to internal methods.
 */
using System.Data;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics.Common;
using Torritix.TechHub.Analytics.Interfaces;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Analytics;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Concurrency;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Exceptions.DataManager;
using Torritix.TechHub.Sdk.Metadata;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Torritix.TechHub.Analytics.AlertManager;

/// <summary>
/// Plugin for monitoring system alerts.
/// </summary>
public partial class AlertManager : BaseAnalyticsManager<IAlerter, IAlertDatatypeMetadata>, IAlertManager
{
    /// <summary>
    /// Returns the new RequestId. The steps run in this order: the dependency check, the
    /// Constructed alert type check, the disabled check, the state change, the in-memory add, and
    /// then the optional save. If the save fails, the request is taken out of memory and stopped,
    /// and the original exception is rethrown. If that rollback also fails, an AggregateException
    /// holding both failures is thrown.
    /// </summary>
    private async Task<CustomAlertRequestId> RegisterCustomRealtimeAlertRequestInternalAsync(
        CustomAlertRequestData customAlertRequest,
        DatabaseBehavior behavior,
        CancellationToken ct)
    {
        ValidateDataManagerDependency();

        var metadata = GetMetadata(customAlertRequest.DatatypeId);
        // Only Constructed alert types accept custom parameters; any other type throws before any
        // state or memory is touched.
        if (metadata.AlertType != AlertType.Constructed)
        {
            throw new InvalidOperationException(
                $"Cannot create custom parameters for {metadata.Name} alerts of alert type {metadata.AlertType}");
        }

        var state = GetDatatypeStateInternal(metadata.DatatypeId);

        ThrowIfDisabledDatatype(metadata.DatatypeId, state);

        // Only the Ready state is promoted to Collecting; any other non-disabled state is left as
        // it is.
        if (state == DatatypeState.Ready)
        {
            _log.Info(
                $"{nameof(RegisterCustomRealtimeAlertRequestInternalAsync)}: Marking datatype {metadata.DatatypeId} as {DatatypeState.Collecting} now that it has been requested.");
            await SetDatatypeStateInternalAsync(
                metadata.DatatypeId,
                DatatypeState.Collecting,
                UserRole.Plugin,
                ct);
        }

        // The in-memory add runs before the save, so a duplicate client request throws
        // DuplicateRequestException before anything is written to the data manager.
        var registerStoredRequest = await RegisterCustomAlertInMemoryAsync(customAlertRequest, metadata, ct);

        var request = registerStoredRequest;

        // Only store the request in the datamanager if required
        if (behavior == DatabaseBehavior.Store)
        {
            try
            {
                _log.Info(
                    $"Saving the request with id {request.RequestId} to the data manager...");
                await _analyticsDm.SaveCustomAlertRequestAsync(customAlertRequest, ct);
            }
            catch (Exception ex)
            {
                _log.Error(
                    ex,
                    $"Failed to store the custom alert request to the database");

                try
                {
                    // Rollback takes the same per-key lock as the add and removes only this
                    // RequestId, so other clients' requests on the same key stay in place.
                    var sk = new SubscriptionKey(request.DatatypeId, request.ItemId);
                    using ( await _customAlertRequestsAccess.AcquireAsync(
                               sk,
                               ct))
                    {
                        _customAlertRequests[sk]
                            .RemoveAll(r => r.RequestId == request.RequestId);
                    }

                    // Stopping the request prevents its expiry watcher from later trying to cancel
                    // a request that no longer exists.
                    request.Stop();
                }
                catch (Exception ex2)
                {
                    _log.Error($"Failed to fully rollback the custom alert request {request.RequestId}")
                        .Debug(
                            request.DatatypeId,
                            ex2);

                    // If the rollback itself fails, both exceptions are surfaced together;
                    // otherwise the bare throw below rethrows the storage exception with its stack
                    // intact.
                    throw new AggregateException(ex, ex2);
                }

                throw;
            }
        }

        _log.Info(
            $"Returning request ID {request.RequestId} to client app {request.ClientAppId}");

        return request.RequestId;
    }
    /// <summary>
    /// Builds the request, arms its expiry watcher, and appends it to the list for its key under
    /// that key's lock. Each client may hold one request per datatype and item pair; a second one
    /// is stopped and rejected with DuplicateRequestException.
    /// </summary>
    private async Task<CustomAlertRequest> RegisterCustomAlertInMemoryAsync(
        CustomAlertRequestData customAlertRequest,
        IAlertDatatypeMetadata metadata,
        CancellationToken ct)
    {
        var request = new CustomAlertRequest(customAlertRequest, _log);
        _log.Info(
            $"Prepared client app {request.ClientAppId} request {request.RequestId} for datatype {metadata.Name}.");
        _log.Trace("Request details: " + JsonConvert.SerializeObject(request, Formatting.Indented));

        // Watch for request expiration
        request.WatchExpiry(
            async r =>
            {
                // The expiry callback cancels through the public cancel path using the manager's
                // own _tokenSource token, not the registering call's ct. Any failure is logged as
                // a warning and not propagated.
                try
                {
                    _log.Info($"Removing expired request {r.RequestId} for {r.DatatypeId} by {r.ClientAppId}");
                    await CancelCustomAlertRequestAsync(
                        r.ClientAppId,
                        r.DatatypeId,
                        r.ItemId,
                        _tokenSource.Token);

                    r.Stop();
                }
                catch (Exception ex)
                {
                    _log.Warning($"An exception occurred while handling an expired collection request: {ex}");
                }
            });

        _log.Info($"Adding request {request.RequestId} to custom alerts...");
        var sk = new SubscriptionKey(request.DatatypeId, request.ItemId);
        using ( await _customAlertRequestsAccess.AcquireAsync(
                   sk,
                   ct))
        {
            if (_customAlertRequests.TryGetValue(
                    sk,
                    out var requests) &&
                requests.FirstOrDefault(x => x.ClientAppId == request.ClientAppId) is not null)
            {
                request.Stop();
                throw new DuplicateRequestException(
                    $"Client {request.ClientAppId} already has custom parameters for {metadata.Name}");
            }

            // TryAdd creates an empty list only for a key seen for the first time. Lists emptied
            // by later removals stay in the map, which is why the Ready check in cancel looks for
            // non-empty lists.
            _customAlertRequests.TryAdd(
                sk,
                new List<CustomAlertRequest>());

            _customAlertRequests[sk].Add(request);
        }

        return request;
    }

    /// <inheritdoc/>
    public async Task CancelAllClientRequestsAsync(
        ClientAppId clientAppId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        try
        {
            var aggregator = new ExceptionAggregator();
            var requests = new List<CustomAlertRequest>();

            // The keys are copied with ToList so the map may change during the loop. Each key is
            // locked only while its matching requests are copied, and the removals run after every
            // lock has been released.
            var currentSubscriptionSubjects = _customAlertRequests.Keys.ToList();

            foreach (var sk in currentSubscriptionSubjects)
            {
                using ( await _customAlertRequestsAccess.AcquireAsync(
                           sk,
                           ct))
                {
                    requests.AddRange(
                        _customAlertRequests[sk]
                            .Where(x => x.ClientAppId == clientAppId));
                }
            }

            foreach (var request in requests)
            {
                // ExceptionAggregator keeps going after a failed removal, so one bad request does
                // not block the rest; the collected failures are thrown together on the next step.
                await aggregator.ExecuteAsync(
                    async () =>
                    {
                        await RemoveCustomAlertRequestAsync(
                            request.ClientAppId,
                            request.RequestId,
                            ct);
                    });
            }

            aggregator.ThrowIfExceptionsPresent("Failures occurred while removing all client requests");
        }
        catch (Exception ex) when (ex is not AggregateException)
        {
            var message = $"Failed to cancel requests by client";
            _log.Error(message)
                .Debug(
                    ex,
                    $"{message} {clientAppId}");

            throw new AggregateException(message, ex);
        }
    }

    /// <inheritdoc/>
    public async Task CancelCustomAlertRequestAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        CancellationToken ct)
    {
        // A missing key throws KeyNotFoundException and a missing client request throws
        // DtpException; both reach the generic catch and leave as an AggregateException.
        await _notificationSupport.WaitForStartAsync(ct);
        using (var linkedToken = LinkToken(ct))
        {
            CustomAlertRequest? request = null;
            var sk = new SubscriptionKey(datatypeId, itemId);

            // Remove memory entry if found
            try
            {
                using ( await _customAlertRequestsAccess.AcquireAsync(
                           sk,
                           ct))
                {
                    if (!_customAlertRequests.TryGetValue(sk, out var requests))
                    {
                        throw new KeyNotFoundException(
                            $"Cannot unsubscribe client {clientAppId} from datatype {datatypeId} with no requests");
                    }

                    request = requests.FirstOrDefault(x => x.ClientAppId == clientAppId);
                    if (request == null)
                    {
                        throw new DtpException("No request found");
                    }

                    // The data manager removal runs before the in-memory removal, so a database
                    // failure other than NoRecordsDeletedException leaves the memory entry in
                    // place.
                    await _analyticsDm.RemoveCustomAlertRequestAsync(request.RequestId, ct);
                    _customAlertRequests[sk].RemoveAll(r => r.RequestId == request.RequestId);
                }
            }
            catch (NoRecordsDeletedException)
            {
                // No stored record, as for a request registered without DatabaseBehavior.Store, is
                // only a warning. The lock is acquired again because the throw already left the
                // first using block, and the memory entry is still removed.
                _log.Warning(
                    $"No record for {request.DatatypeId} {(request.ItemId.IsSpecific ? $"and item id {request.ItemId}" : "")} by client {clientAppId} was found in the database");

                using ( await _customAlertRequestsAccess.AcquireAsync(
                           sk,
                           ct))
                {
                    _customAlertRequests[sk]
                        .RemoveAll(r => r.RequestId == request.RequestId);
                }
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped and rethrown, so the request is neither stopped
                // nor is the datatype state reset.
                var message = $"Failed to cancel a request by client";
                _log.Error(message)
                    .Debug(
                        ex,
                        $"{message} {clientAppId} {datatypeId}{(itemId.IsSpecific ? $" {itemId}" : "")}");

                throw new AggregateException(message, ex);
            }

            // The removed request's expiry watcher must not later cancel a new request for this key.
            request.Stop();

            // If we did not have any subscriptions left for this datatype, set the datatype state back to ready to collect
            try
            {
                using ( await _customAlertRequestsAccess.AcquireAsync(
                           sk,
                           ct))
                {
                    // The scan covers every item key of this datatype, not only sk. For example,
                    // if (D, item1) is now empty but (D, item2) still holds one request, D stays
                    // Collecting. A failure here is only logged, because the request has already
                    // been cancelled.
                    if (!_customAlertRequests.Any(kvp =>
                            kvp.Key.DatatypeId == sk.DatatypeId && kvp.Value.Any()))
                    {
                        await SetDatatypeStateInternalAsync(
                            sk.DatatypeId,
                            DatatypeState.Ready,
                            UserRole.Plugin,
                            ct);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(
                    ex,
                    $"Failed to return the datatype state to {DatatypeState.Ready} after removing the last custom request");
            }
        }
    }

    /// <inheritdoc/>
    public async Task SubscribeForCustomAlertsAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        IAlertParameters parameters,
        IObserver<IAlertDatatypeItem> observer,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // The caller's parameters are passed straight to the internal subscribe, unlike the
        // default variant below.
        await SubscribeForAlertsInternalAsync(
            clientAppId,
            datatypeId,
            itemId,
            parameters,
            observer,
            ct);
    }

    /// <inheritdoc/>
    public async Task SubscribeForDefaultAlertsAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        IObserver<IAlertDatatypeItem> observer,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // The parameters come from the datatype's metadata DefaultAlertParameters. An unknown
        // datatypeId makes FirstOrDefault return null, so the property access throws
        // NullReferenceException; the ! operator only silences the compiler warning.
        await SubscribeForAlertsInternalAsync(
            clientAppId,
            datatypeId,
            itemId,
            AvailableDatatypeMetadata.FirstOrDefault(m => m.DatatypeId == datatypeId)!.DefaultAlertParameters,
            observer,
            ct);
    }

    /// <inheritdoc/>
    public async Task UnsubscribeFromAlertsAsync(
        ClientAppId clientAppId,
        DatatypeId datatypeId,
        ItemId itemId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        await UnsubscribeFromAlertsInternalAsync(
            clientAppId,
            datatypeId,
            itemId,
            ct);
    }

    /// <inheritdoc/>
    public async Task UnsubscribeClientAsync(
        ClientAppId clientAppId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);
        var observersToRemove = await GetObserversToRemoveAsync(
            clientAppId,
            ct);

        foreach (var (_, observerMap) in observersToRemove)
        {
            // Each returned observer map is expected to hold the client. A false result from
            // Remove is logged as a configuration error, and the loop continues with the next map.
            if (!observerMap.Remove(clientAppId))
            {
                _log.Error("INVALID CONFIGURATION: Client is not subscribed to the datatypeId even though an observer was found");
            }
        }
    }

    /// <inheritdoc/>
    public async Task SetDatatypeStateAsync(
        DatatypeId datatypeId,
        DatatypeState state,
        UserRole role,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // The caller's role is passed through, whereas register and cancel always change state as
        // UserRole.Plugin.
        await SetDatatypeStateInternalAsync(
            datatypeId,
            state,
            role,
            ct);
    }

    /// <inheritdoc/>
    public async Task<DatatypeState> GetDatatypeStateAsync(
        DatatypeId datatypeId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // Once start has completed, the state is read synchronously from the internal store.
        return GetDatatypeStateInternal(datatypeId);
    }
}
