/*
 * Serves client SDK requests for instrumentation by forwarding them to a collection manager
 * plugin, resolved lazily as a dependency, and to the inherited DataManager. Every public
 * operation first awaits a start gate that opens once four conditions hold: the collection manager
 * resolves, it reports initialized, the base handler reports Initialized, and the configuration
 * profile helper exists. App registration and unregistration events start fire-and-forget tasks.
 * Registration enables the datatypes of the client's configuration profiles, and unregistration
 * cancels the client's requests and disables those profiles. Streaming methods run lazily, so
 * their waiting, validation and wrapping happen when the caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;

using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.PluginInterfaces;
using Torritix.TechHub.Common.PluginInterfaces.Instrumentation;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Configuration;
using Torritix.TechHub.Instrumentation.Interfaces;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.TechHub.Sdk.Common.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.BaseClasses;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Metadata;

using Newtonsoft.Json;

using DatatypeRestrictions = Torritix.TechHub.Common.Utilities.DatatypeRestrictions;

namespace Torritix.TechHub.Instrumentation
{
	/// <summary>
	/// Implements all of the IClientRequestHandler operations for the Instrumentation collection manager
	/// </summary>
	[DtpPlugin("{8328a7f0-21b0-41cd-85bf-7e019afd273d}", Name, Description)]
	[DtpPublisher]
	[PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}",
				   Version = Version,
				   AllowDynamicResolving = true)]
	[PluginRequires(Id = "{2f2b6c6b-b306-4a6c-933a-71ac7ae1db30}",
				   Version = Version,
				   AllowDynamicResolving = true)]
	[PluginRequires(Id = "{a7036587-de7b-46a5-a946-647c1916408d}",
				   Version = Version,
				   AllowDynamicResolving = true)]
	[PublishedInterface(typeof(IClientRequestHandler))]
	[DependencyKnownTypes(typeof(ICollectionManager), typeof(IDataManager))]
	public class ClientRequestHandler : BaseClientRequestHandler<IDataManager>,
										IClientRequestHandler,
										IAppRegistration,
										IStreamingSupport,
										IDataStreaming,
										IInitializationNotificationSupport,
										IDatatypeRestrictions,
										ISecureFileStoreClient
	{
		private const string Name = "Instrumentation Client Request Handler Plugin";
		/// <summary>
		/// Passed to the base constructor as the log identifier.
		/// </summary>
		private const string LogId = "INST_CRH";
		/// <summary>
		/// Used as the plugin version, as the API version in GetAgentPluginInfo, and as the
		/// required version of each dependency in the PluginRequires attributes.
		/// </summary>
		private const string Version = "3.1.3.8174";
		private const string Description = "Server side client SDK for client registration," +
										" subscription of collection datatypes and unregistration.";

		/// <summary>
		/// Re-read through the dependency helper on each access, so it can be null until the
		/// dependency resolves; the first start condition checks exactly this.
		/// </summary>
		private ICollectionManager _collectionManager => _pluginHelper.GetPlugin<ICollectionManager>();

		/// <summary>
		/// Every public operation awaits WaitForStartAsync on this before touching the collection
		/// manager, data manager or profile helper.
		/// </summary>
		private readonly InitializationNotificationSupport _notificationSupport;
		private readonly PluginDependencyHelper _pluginHelper;
		/// <summary>
		/// Written by OnBaseInitialized, which runs from the base state notification or from the
		/// startup task below.
		/// </summary>
		private bool _baseInitialized = false;
		/// <summary>
		/// Set only by the dependency callback passed to the helper in the constructor, and never
		/// cleared.
		/// </summary>
		private bool _collectionManagerInitialized = false;
		/// <summary>
		/// Null until OnBaseInitialized creates it; the registration handlers and
		/// RetrieveClientDataAsync dereference it.
		/// </summary>
		private ConfigurationProfileRequestHandlerHelper _configurationProfiles;

		/// <summary>
		/// Upper bound checked by StartPeriodicCollectionRequestAsync; a duration of exactly 30
		/// days passes because the comparison is strictly greater-than.
		/// </summary>
		private TimeSpan MaximumAllowedDuration { get; } = TimeSpan.FromDays(30);

		/// <summary>
		/// Constructor for <see cref="ClientRequestHandler"/>
		/// </summary>
		/// <param name="agent">Instance of the Unity <see cref="IAgent"/></param>
		public ClientRequestHandler(IAgent agent) : base(LogId)
		{
			// The callback records that the collection manager finished initializing, then opens
			// the start gate if the other three conditions also already hold.
			_pluginHelper = new PluginDependencyHelper(agent, _log, typeof(ICollectionManager),
													   e =>
													   {
			    _collectionManagerInitialized = true;

			    if (_notificationSupport.InitializationConditionsMet())
														   {
			    _notificationSupport.SignalInitialization();
														   }
													   });

			// The four conditions are evaluated when InitializationConditionsMet is called, so
			// their order here matches the order in which they tend to become true.
			_notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[]
																				{
																					() => _collectionManager != null,
																					() => _collectionManagerInitialized,
																					() => _baseInitialized,
																					() => _configurationProfiles != null
																				});

			// Re-raises the gate's state changes on this class's own event, so subscribers of the
			// published interface see the combined state rather than the base state.
			_notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

			// Wait for the base to initialize
			Task.Run(async () =>
					 {
			     // Subscribes before reading the current state so that a transition to Initialized
			     // between the two steps is not missed.
			     base.InitializationStateNotification += (s, e) => OnBaseInitialized(e.CurrentState);

			     // Covers a base that had already reached Initialized before the subscription
			     // above, which would otherwise never raise a notification.
			     if (await base.GetCurrentInitializationStateAsync() == InitializationState.Initialized)
			     {
			     	OnBaseInitialized(InitializationState.Initialized);
			     }
					 });

			// Hook up the app registration 
			AppRegistered += OnAppRegistered;
			// Both handlers rely on _configurationProfiles, which exists only after
			// OnBaseInitialized has run.
			AppUnregistered += OnAppUnregistered;
		}

		#region Plugin methods
		/// <inheritdoc />
		public AgentPluginInfo GetAgentPluginInfo()
		{
			// The GUID comes from PluginInformation rather than from the DtpPlugin attribute
			// literal.
			return new AgentPluginInfo
				   {
					   PluginName = Name,
					   PluginGuid = PluginInformation.Instrumentation.ClientRequestHandler.Guid,
					   PluginVersion = Version,
					   PluginDescription = Description,
					   PluginEnabled = true,
					   PluginApiVersion = Version
				   };
		}

		/// <inheritdoc />
		public void OnStartPlugin()
		{
			_log.Trace("Starting ClientRequestHandler...");
			using (new Disposable(() => _log.Trace("Started ClientRequestHandler."), _log))
			{
			}
		}

		/// <inheritdoc />
		public void OnStopPlugin()
		{
			_log.Trace("Stopping ClientRequestHandler...");

			using (new Disposable(() => _log.Trace("Stopped ClientRequestHandler."), _log))
			{
				// The token source is set to null after disposal; the app registration handlers
				// then pass an uncancelled token, and the methods that link to it dereference it
				// afterwards.
				_tokenSource?.Cancel();
				_tokenSource?.Dispose();
				_tokenSource = null;
			}
		}

		/// <inheritdoc />
		public async Task CancelPeriodicCollectionRequestAsync(ClientAppId clientAppId,
															   DatatypeId datatypeId,
															   ItemId itemId,
															   CancellationToken cancellationToken)
		{
			// Blocks until the start gate opens or the caller's token is cancelled.
			await _notificationSupport.WaitForStartAsync(cancellationToken);

			using var linkedTokenSource = LinkToken(cancellationToken);

			// Runs before cancelling, so an unregistered client fails here without reaching the
			// collection manager.
			await ValidateClientRegisteredAsync(clientAppId, cancellationToken);

			await _collectionManager.CancelClientRequestAsync(clientAppId, datatypeId, itemId, linkedTokenSource.Token);
		}

		/// <inheritdoc />
		public async IAsyncEnumerable<ICollectionDatatypeItem> CollectDatatypeAsync(ClientAppId clientAppId,
																					DatatypeId datatypeId,
																					ItemId itemId,
																					TimeSpan maximumAge,
																					[EnumeratorCancellation] CancellationToken ct)
		{
			// Nothing in an async iterator runs until the caller first enumerates, so this wait
			// and the validation below are deferred until then.
			await _notificationSupport.WaitForStartAsync(ct);

			List<ICollectionDatatypeItem> results;

			// C# forbids yield return inside a try block that has a catch clause, so the whole
			// result is gathered into a list here and yielded afterwards; any collection error is
			// wrapped and thrown before the first item.
			try
			{
				using var linkedTokenSource = LinkToken(ct);

				await ValidateClientRegisteredAsync(clientAppId, ct);

				results = await _collectionManager.CollectDatatypeAsync(clientAppId, datatypeId,
																		itemId, maximumAge,
																		ct);
			}
			catch (Exception ex)
			{
				// WrapAndLog logs and returns a wrapping exception that carries the client,
				// datatype and item identifiers.
				throw ex.WrapAndLog($"{nameof(CollectDatatypeAsync)}: clientAppId({clientAppId}),datatype({datatypeId}), itemId({itemId})", _log, "Collecting the datatype value");
			}

			foreach (var result in results)
			{
				yield return result;
			}
		}

		/// <inheritdoc />
		public async IAsyncEnumerable<ICollectionDatatypeItem> CollectDatatypeUsingDefaultAgeAsync(ClientAppId clientAppId,
																								   DatatypeId datatypeId,
																								   ItemId itemId,
																								   [EnumeratorCancellation]
																								   CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			List<ICollectionDatatypeItem> results;

			try
			{
				using var linkedTokenSource = LinkToken(ct);

				await ValidateClientRegisteredAsync(clientAppId, ct);

				// Unlike CollectDatatypeAsync, this passes the linked token rather than the
				// caller's token to the collection manager.
				results = await _collectionManager.CollectDatatypeUsingDefaultAgeAsync(clientAppId, datatypeId, itemId,
																					   linkedTokenSource.Token);
			}
			catch (Exception ex)
			{
				throw ex.WrapAndLog($"{nameof(CollectDatatypeUsingDefaultAgeAsync)}: clientAppId({clientAppId}),datatype({datatypeId}),itemId({itemId})", _log, "Collecting the datatype value with the default maximum age");
			}

			foreach (var result in results)
			{
				yield return result;
			}
		}


		/// <inheritdoc />
		public async IAsyncEnumerable<ICollectionDatatypeItem>
			RetrieveCollectionDatatypeAsync(DatatypeId datatypeId,
											ItemId itemId,
											DateTimeOffset from,
											DateTimeOffset to,
											[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			await _notificationSupport.WaitForStartAsync(cancellationToken);

			var duration = to.Subtract(from);
			// Rejects a range that ends before it starts; from 10:00 to 09:00 gives minus one hour
			// and throws.
			if (duration.Ticks < 0)
			{
				var message = $"Negative time range from {from} to {to}";
				_log.Debug(message);
				throw new ArgumentException(message);
			}

			var currentTime = DateTimeOffset.UtcNow;
			// Only the start is compared with now: a from one minute ahead of the current UTC time
			// throws, while a past from with a future to is accepted.
			duration = currentTime.Subtract(from);
			if (duration.Ticks < 0)
			{
				var message = $"Future time range from {from} to {to}";
				_log.Debug(message);
				throw new ArgumentException(message);
			}

			// ItemId.IsAll only changes the wording of the debug message.
			var itemMessage = itemId.IsAll ? "all item id" : $"item id {itemId}";
			_log.Debug($"Retrieving persisted collection data for datatype {datatypeId} with {itemMessage} from {from} to {to}.");


			IAsyncEnumerable<ICollectionDatatypeItem> results;

			try
			{
				using var linkedTokenSource = LinkToken(cancellationToken);

				// This call only creates the sequence; errors raised while it is enumerated below
				// occur outside this try and are not wrapped.
				results = DataManager.RetrieveSavedCollectionDataAsync(datatypeId, itemId, from, to, linkedTokenSource.Token);
			}
			catch (Exception ex)
			{
				throw ex.WrapAndLog(nameof(RetrieveCollectionDatatypeAsync), _log, "Retrieving saved collection data");
			}

			await foreach (var result in results)
			{
				yield return result;
			}
		}

		/// <inheritdoc />
		public async IAsyncEnumerable<CollectionRequestData> RetrievePeriodicCollectionRequestsAsync(ClientAppId clientAppId,
																							  DatatypeId datatypeId,
																							  ItemId itemId,
																							  [EnumeratorCancellation] CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			var itemMessage = itemId.IsAll ? "all items" : $"item {itemId}";
			_log.Debug($"Retrieving periodic collection request for datatype {datatypeId} with {itemMessage} for client {clientAppId}.");

			IEnumerable<CollectionRequestData> results;

			try
			{
				using var linkedTokenSource = LinkToken(ct);

				// Reassigning ct makes the validation, the retrieval and ToListAsync below all
				// observe the linked token.
				ct = linkedTokenSource.Token;

				await ValidateClientRegisteredAsync(clientAppId, ct);

				// ToListAsync fully materializes the requests inside the try, so retrieval errors
				// are wrapped and logged.
				results = await DataManager.RetrieveCollectionRequestAsync(clientAppId, datatypeId, itemId,
																		   ct).ToListAsync(ct);
			}
			catch (Exception ex)
			{
				throw ex.WrapAndLog($"{datatypeId} \"{itemId}\"", _log, "Retrieving periodic collection request");
			}

			foreach (var result in results)
			{
				yield return result;
			}
		}

		/// <inheritdoc />
		public async Task<CollectionRequestId> StartPeriodicCollectionRequestAsync(ClientAppId clientAppId,
																				   DatatypeId datatypeId,
																				   ItemId itemId,
																				   TimeSpan collectionInterval,
																				   TimeSpan requestDuration,
																				   CancellationToken cancellationToken)
		{
			await _notificationSupport.WaitForStartAsync(cancellationToken);

			_log.Debug($"Registering client {clientAppId} periodic collection request for datatype {datatypeId}");

			// Timeout.InfiniteTimeSpan is minus one millisecond and would pass the greater-than
			// test, so it is rejected explicitly; 31 days exceeds the 30-day cap and throws, and
			// this exception is raised outside the try, so it is not wrapped.
			if (requestDuration == Timeout.InfiniteTimeSpan ||
				requestDuration == TimeSpan.MaxValue ||
				requestDuration > MaximumAllowedDuration)
			{
				throw new DisallowedDurationException($"Request duration cannot exceed max allowed duration of {MaximumAllowedDuration} days");
			}

			try
			{
				// Here the linking is called directly on _tokenSource rather than through
				// LinkToken.
				using var linkedTokenSource = _tokenSource.LinkToken(cancellationToken);

				await ValidateClientRegisteredAsync(clientAppId, linkedTokenSource.Token);

				var requestData = new CollectionRequestData(
															clientAppId,
															datatypeId,
															itemId,
															collectionInterval,
															requestDuration);

				// Writes the full request as indented JSON at trace level.
				_log.Trace("StartPeriodicCollectionRequestAsync: Request Details:\n " +
						   JsonConvert.SerializeObject(requestData, Formatting.Indented));

				// The collection request id returned by the collection manager is passed straight
				// back to the caller.
				return await _collectionManager.RegisterCollectionRequestAsync(requestData, linkedTokenSource.Token);
			}
			catch (Exception ex)
			{
				throw ex.WrapAndLog($"{nameof(StartPeriodicCollectionRequestAsync)} registering periodic collection request for {datatypeId} by client {clientAppId}", _log, "Periodic request registration");
			}
		}

		/// <summary>
		/// <see cref="IDatatypeRestrictions.GetCurrentDatatypeRestrictionsAsync"/>
		/// </summary>
		/// <param name="ct"><see cref="IDatatypeRestrictions.GetCurrentDatatypeRestrictionsAsync"/></param>
		/// <returns><see cref="IDatatypeRestrictions.GetCurrentDatatypeRestrictionsAsync"/></returns>
		public async Task<DatatypeRestrictions> GetCurrentDatatypeRestrictionsAsync(CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			// Goes straight to the collection manager with the caller's token: no client check and
			// no linked token; the three metadata methods further down do the same.
			return await _collectionManager.GetCurrentDatatypeRestrictionsAsync(ct);
		}

		/// <inheritdoc />
		public async IAsyncEnumerable<ICollectionDatatypeMetadata> GetMetadataByCommodityAsync(CommodityType commodityType,
																							   [EnumeratorCancellation] CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			IEnumerable<ICollectionDatatypeMetadata> results;

			try
			{
				using var linkedTokenSource = LinkToken(ct);

				// Awaited inside the try, so failures fetching the metadata are wrapped before
				// anything is yielded.
				results = await _collectionManager.GetDatatypeMetadataByCommodityAsync(commodityType, linkedTokenSource.Token);
			}
			catch (Exception ex)
			{
				throw ex.WrapAndLog(nameof(GetMetadataByCommodityAsync), _log, $"Failed to collect metadata for {commodityType}");
			}

			foreach (var result in results)
			{
				yield return result;
			}
		}

		/// <inheritdoc />
		public async IAsyncEnumerable<ICollectionDatatypeItem> RetrieveClientDataAsync(ClientAppId clientAppId,
																						 DatatypeId datatypeId,
																						 ItemId itemId,
																						 DateTimeOffset fromTime,
																						 DateTimeOffset toTime,
																						 [EnumeratorCancellation] CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			// Validation happens before any data is yielded, so an unregistered client gets no
			// partial results.
			await ValidateClientRegisteredAsync(clientAppId, ct);

			// Results come from three sources yielded in order: the client itself, each profile
			// tied to it, then the fixed client id; nothing removes duplicates across them.
			await foreach (var result in RetrieveForClient(clientAppId))
			{
				yield return result;
			}

			// Picks profiles whose associated applications include this client; each profile id
			// then acts as a client id, matching how EnableDatatypesAsync submits profile requests
			// under ClientAppId(profile.ProfileId).
			var profiles = (await _configurationProfiles.LoadConfigurationProfilesAsync(ct))
				.Where(p => p.AssociatedClientApplications.FirstOrDefault(c => c.Id == clientAppId) != null);

			foreach (var profile in profiles)
			{
				await foreach (var result in RetrieveForClient(new ClientAppId(profile.ProfileId.ToString())))
				{
					yield return result;
				}
			}

			// Compatibility stop gap code until we can get the server to pass an appropriate clientAppId in this case.
			// unfortunately, the server uses the data manager client id to send TAG to us, so
			// we have to use the data manager (\main) client id here.
			await foreach (var result in RetrieveForClient(new ClientAppId("{682F7AA8-6B26-4CC4-830D-852D199E4FCD}")))
			{
				yield return result;
			}

			// The local function captures the datatype, item, time range and caller token, so all
			// three sources share the same filter.
			IAsyncEnumerable<ICollectionDatatypeItem> RetrieveForClient(ClientAppId client) =>
				DataManager.RetrieveSavedCollectionDataForClientAsync(client, datatypeId, itemId, fromTime, toTime, ct);
		}


		/// <inheritdoc />
		public IAsyncEnumerable<ICollectionDatatypeItem> RetrieveDailyClientDataAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, DateTimeOffset date, CancellationToken ct)
		{
			// date.Date drops the time and keeps the offset: 14:30 at +02:00 gives 00:00 +02:00
			// through 00:00 +02:00 the next day; the start gate and validation run inside
			// RetrieveClientDataAsync once enumeration begins.
			var dayStart = new DateTimeOffset(date.Date, date.Offset);
			var dayEnd = dayStart + TimeSpan.FromDays(1);

			return RetrieveClientDataAsync(clientAppId, datatypeId, itemId, dayStart, dayEnd, ct);
		}


		/// <inheritdoc />
		public async ValueTask<ICollectionDatatypeMetadata> GetDatatypeMetadataAsync(DatatypeId datatypeId, CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			return await _collectionManager.GetDatatypeMetadataAsync(datatypeId, ct);
		}

		/// <inheritdoc />
		public async ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetAllDatatypeMetadataAsync(CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			return await _collectionManager.GetAllDatatypeMetadataAsync(ct);
		}

		/// <inheritdoc />
		public async ValueTask<IEnumerable<ICollectionDatatypeMetadata>> GetDatatypeMetadataByCommodityAsync(CommodityType commodityType, CancellationToken ct)
		{
			await _notificationSupport.WaitForStartAsync(ct);

			return await _collectionManager.GetDatatypeMetadataByCommodityAsync(commodityType, ct);
		}

		/// <inheritdoc />
		public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;

		/// <inheritdoc />
		public async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
		{
			return await _notificationSupport.GetCurrentInitializationStateAsync();
		}

		private void OnBaseInitialized(InitializationState state)
		{
			// Any state other than Initialized clears the flag, so a later non-initialized
			// notification closes that condition again.
			_baseInitialized = state == InitializationState.Initialized;

			// The helper is recreated on every base notification, whatever the state, which
			// satisfies the fourth start condition as soon as the first notification arrives.
			_configurationProfiles = new ConfigurationProfileRequestHandlerHelper(DataManager, _log);

			if (_notificationSupport.InitializationConditionsMet())
			{
				_notificationSupport.SignalInitialization();
			}
		}

		private void OnAppRegistered(object sender, AppRegistrationStateEventArgs e)
		{
			_log.Trace("Entering OnAppRegistered");

			// The task is discarded, so ActivateConfigurationProfileAsync catches and logs its own
			// failures; after OnStopPlugin has nulled the token source, CancellationToken.None is
			// used.
			_ = ActivateConfigurationProfileAsync(e.ClientAppId, _tokenSource?.Token ?? CancellationToken.None);
		}

		private void OnAppUnregistered(object sender, AppRegistrationStateEventArgs e)
		{
			_log.Trace("Entering OnAppUnregistered");

			_ = DisableConfigurationProfileAsync(e.ClientAppId, _tokenSource?.Token ?? CancellationToken.None);
		}

		/// <summary>
		/// Hands EnableDatatypesAsync to the profile helper as the action to run for the client's
		/// profiles; any exception is logged, never rethrown.
		/// </summary>
		private async Task ActivateConfigurationProfileAsync(ClientAppId appId, CancellationToken cancellationToken)
		{
			try
			{
				await _configurationProfiles.ActivateConfigurationProfilesForClientAsync(
																						 appId,
																						 EnableDatatypesAsync,
																						 cancellationToken);
			}
			catch (Exception e)
			{
				_log.Error(e, $"An unexpected exception occurred while activating profiles for {appId}");
			}
		}

		private async Task DisableConfigurationProfileAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
		{
			try
			{
				// Runs two unregistration steps in order, cancelling the client's requests and
				// then disabling its profiles; failures collected by the aggregator are raised
				// together and caught by the outer handler.
				var aggregator = new ExceptionAggregator();

				await aggregator.ExecuteAsync(async () => await _collectionManager.CancelAllClientRequestsAsync(clientAppId, cancellationToken));

				await aggregator.ExecuteAsync(async () => await _configurationProfiles.DisableConfigurationProfilesForClientAsync(clientAppId,
																									Check,
																									cancellationToken));
				aggregator.ThrowIfExceptionsPresent("Failures occurred while performing unregistration steps");

				// Per-profile action for disabling: it removes the profile's collection requests,
				// then returns non-periodic datatypes to Dormant unless another active profile
				// still lists them.
				async Task Check(IConfigurationProfile p, CancellationToken ct)
				{
					await _collectionManager.RemoveProfileRequestsAsync(p.DatatypeIds, p.ProfileId, ct);

					var profiles = await _configurationProfiles.LoadConfigurationProfilesAsync(cancellationToken);

					// This query is deferred, so it is evaluated again over the loaded profiles
					// for each Contains call in the loop below.
					var datatypesInAnotherActiveProfile = profiles.Where(p => p.State == ProfileState.Active).SelectMany(p => p.DatatypeIds).Distinct();

					foreach (var datatype in p.DatatypeIds)
					{
						try
						{
							var metadata = await _collectionManager.GetDatatypeMetadataAsync(datatype, ct);

							// Only non-periodic datatypes were switched to Monitored by
							// EnableDatatypesAsync, so only those are reverted here; periodic ones
							// are left to RemoveProfileRequestsAsync above.
							if (metadata.Trigger == CollectionTrigger.Periodic)
							{
								continue;
							}

							if (!datatypesInAnotherActiveProfile.Contains(datatype))
							{
								// This datatype is no longer being watched by any profiles, so put it back in Dormant state
								await _collectionManager.SetDatatypeStateAsync(datatype, DatatypeState.Dormant, UserRole.Admin, ct);
								_log.Info($"Successfully changed the state of {datatype} back to dormant as no more profiles are watching it");
							}
						}
						catch (Exception ex)
						{
							// A failure on one datatype is logged as a warning and the loop moves
							// on to the next.
							_log.Warning(ex, $"An exception occurred while changing the state back to dormant for datatypeId {datatype}");
						}
					}
				}
			}
			catch (Exception e)
			{
				// The task is discarded by OnAppUnregistered, so failures are logged here and not
				// rethrown.
				_log
				   .Error("Failed to perform unregistration actions")
				   .Debug(e);
			}
		}

		/// <summary>
		/// For each datatype in the profile, a periodic trigger gets a collection request and any
		/// other trigger is set to Monitored as Admin.
		/// </summary>
		private async Task EnableDatatypesAsync(IConfigurationProfile profile, CancellationToken cancellationToken)
		{
			// Registration events can arrive before the gate opens, so this waits for the
			// collection manager before the profile's datatypes are enabled.
			await _notificationSupport.WaitForStartAsync(cancellationToken);

			_log.Debug($"Registering collection requests for profileId: {profile.ProfileId}");

			foreach (var datatype in profile.DatatypeIds)
			{
				try
				{
					var metadata = await _collectionManager.GetDatatypeMetadataAsync(datatype, cancellationToken);

					switch (metadata.Trigger)
					{
						case CollectionTrigger.Periodic:
							// Submitted under the profile id as client id for all items, at the
							// datatype's default interval with an infinite duration; it goes
							// straight to the collection manager, so the 30-day check in
							// StartPeriodicCollectionRequestAsync does not apply.
							var requestData = new CollectionRequestData(new ClientAppId(profile.ProfileId.ToString()), datatype, ItemId.All,
																	metadata.DefaultCollectionInterval, Timeout.InfiniteTimeSpan);

							await _collectionManager.SubmitCollectionRequestAsync(requestData, cancellationToken);

							_log.Debug($"Registered collection request for datatype {metadata.Name}");

							break;

						default:
							// This state bit shouldn't be here but this is how this was implemented initially.  At some
							// point, this should be moved to its own function that is called during the server connect
							// so that when a server connects, the plugins get a chance to perform house-keeping before
							// the client specific stuff gets enabled.
							await _collectionManager.SetDatatypeStateAsync(metadata.DatatypeId, DatatypeState.Monitored, UserRole.Admin, cancellationToken);

							_log.Debug($"Enabled non-periodic datatype {metadata.Name}");

							break;
					}
				}
				catch (Exception e)
				{
					// Errors are caught per datatype, so one failing datatype does not stop the
					// rest of the profile being enabled.
					_log.Error("Failed to enable/register for datatype")
					   .Debug(datatype, e);
				}
			}
		}
		#endregion
	}
}
