using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public sealed partial class CollectionManager
{
    /// <summary>
    /// The scheduler's lookups, datatype states and request removals.
    /// </summary>
    private sealed partial class Scheduler
    {
        public CollectionRequestId GetActiveCollectionRequestId(DatatypeId datatypeId, ItemId itemId)
            => _activeCollectionRequests.TryGetValue(new RequestKey(datatypeId, itemId), out var request)
                ? request.RequestId
                : new CollectionRequestId(Guid.Empty);

        public List<CollectionRequest> GetAllClientRequests(ClientAppId clientAppId, CancellationToken cancellationToken)
            => _collectionRequests.Values.Where(r => r.ContainsKey(clientAppId)).Select(r => r[clientAppId]).ToList();

        public CollectionRequest GetClientRequest(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken cancellationToken)
            => _collectionRequests.TryGetValue(new RequestKey(datatypeId, itemId), out var requests) && requests.TryGetValue(clientAppId, out var request)
                ? request
                : null;

        public DatatypeState GetDatatypeState(DatatypeId datatypeId)
            => _datatypeStates.TryGetValue(datatypeId, out var state) ? state : throw new DtpException($"The scheduler has no state for datatype {datatypeId}");

        public async Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, CancellationToken cancellationToken)
        {
            using (await _datatypeStatesAccess.AcquireAsync(datatypeId, cancellationToken))
            {
                _datatypeStates[datatypeId] = state;
            }
        }

        public async Task RemoveRequestsAsync(ClientAppId clientAppId, ItemId itemId, CancellationToken ct)
        {
            using (await _collectionRequestsAccess.AcquireAsync(AnyDatatype, ct))
            {
                HandleRemoveCollectionRequests(clientAppId, itemId);
                HandleRemoveCollectionRequestsByClient(clientAppId, itemId);
                HandleRemoveCollectionOperations(clientAppId);
            }
        }

        public async Task RemoveRequestsAsync(DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        {
            using (await _collectionRequestsAccess.AcquireAsync(datatypeId, ct))
            {
                HandleRemoveCollectionRequests(datatypeId, itemId);
                HandleRemoveCollectionRequestsByDatatypes(datatypeId, itemId);
                HandleRemoveCollectionOperations(datatypeId, itemId);
            }
        }

        public async Task RemoveRequestsAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct)
        {
            _log.Debug(datatypeId, $"Removing the requests {DescribeRequests(clientAppId, datatypeId, itemId)}");
            using (await _collectionRequestsAccess.AcquireAsync(datatypeId, ct))
            {
                HandleRemoveCollectionRequests(clientAppId, datatypeId, itemId);
                HandleRemoveActiveCollectionRequests(clientAppId, datatypeId, itemId);
                HandleRemoveCollectionOperations(clientAppId, datatypeId, itemId);
            }
        }

        public async Task RemoveRequestByIdAsync(CollectionRequestId requestId, CancellationToken cancellationToken)
        {
            var request = _collectionRequests.Values.SelectMany(r => r.Values).FirstOrDefault(r => r.RequestId == requestId)
                          ?? throw new DtpException($"No request {requestId} is scheduled");
            await RemoveRequestsAsync(request.ClientAppId, request.DatatypeId, request.ItemId, cancellationToken);
        }
    }
}
