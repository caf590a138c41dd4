using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.DataManager.Interfaces;
using Torritix.TechHub.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Instrumentation.CollectionManager;

public partial class CollectionManager
{
	/// <summary>
	/// Scheduler API utility component for the Collection Manager.
	/// </summary>
	private sealed partial class Scheduler : DebugExProperty, IScheduler, IDisposable
	{
		/// <summary>
		/// This will be called by the plugin to stop any active operations related to this client app
		/// </summary>
		/// <param name="clientAppId"> clientAppId that wants to remove all collection operations to the existing data collections</param>
		private void HandleRemoveCollectionOperations(ClientAppId clientAppId)
		{
			// The query is lazy and runs twice, once for Any and once for the loop. Removing
			// entries while it runs is allowed because ConcurrentDictionary enumeration tolerates
			// concurrent changes.
			var existingWorkflows = _activeCollectionOperations
				.Where(kvp => kvp.Value.Request.ClientAppId == clientAppId)
				.Select(kvp => ( RequestKey: kvp.Key, Operation: kvp.Value ));

			if (existingWorkflows == null || !existingWorkflows.Any())
			{
				return;
			}

			foreach (var (key, operation) in existingWorkflows)
			{
				// TryRemove fails if another caller already took this entry. Only the caller that
				// removes an operation disposes it, so this path never disposes an operation
				// twice.
				if (!_activeCollectionOperations.TryRemove(key, out _))
				{
					_log.Error("Failed to remove an active operation");
					continue;
				}

				operation?.Dispose();
			}
		}

		/// <summary>
		/// This will be called by the plugin to stop any active operations related to this client app
		/// </summary>
		/// <param name="datatype"> datatype for the collection operation</param>
		/// <param name="item"> item for the collection operation</param>
		private void HandleRemoveCollectionOperations(DatatypeId datatype, ItemId item)
		{
			// Exact datatype/item match only. An ItemId.All key is not expanded to other items
			// here.
			var workflowKey = new RequestKey(datatype, item);

			if (!_activeCollectionOperations.TryGetValue(workflowKey, out var collectionOperation))
			{
				return;
			}

			if (collectionOperation != null)
			{
				// The entry can disappear between TryGetValue and here. In that case whoever
				// removed it is responsible for disposing it.
				if (!_activeCollectionOperations.TryRemove(workflowKey, out _))
				{
					_log.Error("Failed to remove an active operation");
					return;
				}

				collectionOperation.Dispose();
			}
		}

		/// <summary>
		/// This will be called by the plugin to stop the active collection requests of a client app for a datatype / item pair
		/// </summary>
		/// <param name="clientAppId"> clientAppId that wants to remove its collection requests</param>
		/// <param name="datatypeId">datatypeId of the collection to stop</param>
		/// <param name="itemId">itemId of the collection to stop</param>
		/// <exception cref="DtpException">Thrown when fails to remove some items</exception>
		private void HandleRemoveCollectionRequests(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId)
		{
			// An entry is selected if this client is one of its requesters, and only this client's
			// request is removed from it, so other clients' requests for that pair continue. All
			// stops at the first failed removal, leaves the remaining keys in place and throws.
			if (!_collectionRequests
				.Where(kvp => kvp.Key.DatatypeId == datatypeId && (itemId.IsAll || kvp.Key.ItemId == itemId) && kvp.Value.ContainsKey(clientAppId))
				.Select(kvp => kvp.Key)
				.All(RemoveRequest))
			{
				throw new DtpException($"Failed to remove some requests from the scheduler");
			}

			// Local RemoveRequest
			bool RemoveRequest(RequestKey k)
			{
				// Fails when a concurrent caller removed the same key or this client's request first.
				if (!_collectionRequests.TryGetValue(k, out var info) || !info.Remove(clientAppId, out var req))
				{
					return false;
				}

				// The request is already out of the map before it is stopped. A failing Stop is
				// logged.
				try
				{
					req.Stop();
				}
				catch (Exception e)
				{
					_log.Warning($"Failed while disposing a collection request with id {req.RequestId}: {e}");
				}
				return true;
			}
		}

		/// <summary>
		/// This will be called by the plugin to stop any active collection requests
		/// </summary>
		/// <param name="datatypeId">datatypeId of the collection to stop</param>
		/// <param name="itemId">itemId of the collection to stop</param>
		/// <exception cref="DtpException">Thrown when fails to remove some items</exception>
		private void HandleRemoveCollectionRequests(DatatypeId datatypeId, ItemId itemId)
		{
			// No client filter: every client's requests for the datatype, or for the one item, are
			// removed and stopped.
			if (!_collectionRequests
				.Where(kvp => kvp.Key.DatatypeId == datatypeId && (itemId.IsAll || kvp.Key.ItemId == itemId))
				.Select(kvp => kvp.Key)
				.All(RemoveRequest))
			{
				throw new DtpException($"Failed to remove some requests from the scheduler");
			}

			// Local RemoveRequest
			bool RemoveRequest(RequestKey k)
			{
				if (!_collectionRequests.TryRemove(k, out var info))
				{
					return false;
				}

				info.Values.ForEach(x =>
				{
					try
					{
						x.Stop();
					}
					catch (Exception e)
					{
						_log.Warning($"Failed while disposing a collection request with id {x.RequestId}: {e}"); ;
					}
				});
				return true;
			}
		}

		/// <summary>
		/// This will be called by the plugin to stop the active collection requests of a client app for an item
		/// </summary>
		/// <param name="clientAppId"> clientAppId that wants to remove a collection request</param>
		/// <param name="itemId">itemId of the collection to stop</param>
		/// <exception cref="DtpException">Thrown when fails to remove some items</exception>
		private void HandleRemoveCollectionRequests(ClientAppId clientAppId, ItemId itemId)
		{
			_log.Debug($"Removing client {clientAppId} all datatypes requests");
			// Spans all datatypes. Only this client's request is removed from each entry, and an
			// outer key stays even if its inner dictionary becomes empty.
			if (!_collectionRequests
				.Where(kvp => ( itemId.IsAll || kvp.Key.ItemId == itemId ) && kvp.Value.ContainsKey(clientAppId))
				.Select(kvp => kvp.Value)
				.All(RemoveRequest))
			{
				throw new DtpException($"Failed to remove some requests from the scheduler");
			}

			// Local RemoveRequest
			bool RemoveRequest(Dictionary<ClientAppId, CollectionRequest> d)
			{
				// False only if the client's request was removed after the Where filter saw it.
				if (!d.Remove(clientAppId, out var req))
				{
					return false;
				}

				try
				{
					req.Stop();
				}
				catch (Exception e)
				{
					_log.Warning($"Failed while disposing a collection request with id {req.RequestId}: {e}");
				}

				return true;
			}
		}

		/// <summary>
		/// Finds the collection requests for a given datatype and item from the collection store.
		/// Also returns requests for "*" items.
		/// </summary>
		/// <param name="datatypeId">The datatype id whose scheduled collection requests need to be obtained</param>
		/// <param name="itemId">The item for which to search the requests</param>
		IEnumerable<ClientAppId> FindClientsForDatatype(DatatypeId datatypeId, ItemId itemId)
		{
			// The result lazily combines live key views. A client with both an exact and an
			// ItemId.All request appears twice. When itemId is ItemId.All, both lookups hit the
			// same entry, so every client is listed twice.
			if (_collectionRequests.TryGetValue(new(datatypeId, itemId), out var clientRequests))
			{
				return clientRequests.Keys.Concat(FindClientForDatatypeAllItems(datatypeId));
			}
			else
			{
				// This means that there were no requests for this datatypeId/itemId
				// So return requests for "*" requests
				return FindClientForDatatypeAllItems(datatypeId);
			}

			// Local function
			IEnumerable<ClientAppId> FindClientForDatatypeAllItems(DatatypeId datatypeId)
			{
				var key = new RequestKey(datatypeId, ItemId.All);
				if (!_collectionRequests.TryGetValue(key, out var clientRequests))
				{
					return Enumerable.Empty<ClientAppId>();
				}

				return clientRequests.Keys;
			}
		}

		/// <summary>
		/// This will be called by the plugin to notify the Scheduler state of any new collection requests/changes
		/// </summary>
		/// <param name="requestKey">The datatype / item pair of the request</param>
		/// <param name="request"> A collection request from the Scheduler.</param>
		/// <exception cref="DuplicateRequestException">If a CollectionRequest already exist for the combination of datatypeId, itemId and clientAppId</exception>
		/// <returns>The client requests stored for the datatype / item pair</returns>
		Dictionary<ClientAppId, CollectionRequest> UpdateCollectionRequests(RequestKey requestKey, CollectionRequest request)
		{
			const string methodName = nameof(UpdateCollectionRequests);

			// The dictionary is built before TryAdd, so the entry is installed atomically when the
			// key is new. If the key already exists, this dictionary is discarded.
			var newClientRequests = new Dictionary<ClientAppId, CollectionRequest>
			{
				{ request.ClientAppId, request }
			};
			if (_collectionRequests.TryAdd(requestKey, newClientRequests))
			{
				_log.Verbose($"{methodName}: Creating entry for client app {request.ClientAppId} request {request.RequestId} for datatype {request.DatatypeMetadata.Name}.");
			}
			else
			{
				var clientRequests = _collectionRequests[requestKey];
				// One request per client per datatype/item pair. A second request throws and
				// leaves the existing request untouched.
				if (clientRequests.ContainsKey(request.ClientAppId))
				{
					throw new DuplicateRequestException($"Request exists for {request.DatatypeId} and {request.ItemId}");
				}

				clientRequests[request.ClientAppId] = request;
				_log.Verbose($"{methodName}: Updating entry for client app {request.ClientAppId} request {request.RequestId} for datatype {request.DatatypeMetadata.Name}.");
				// Returns the stored dictionary itself, not a copy.
				return clientRequests;
			}

			return newClientRequests;
		}
	}
}
