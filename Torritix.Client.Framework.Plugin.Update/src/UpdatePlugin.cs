/*
 * Drives self-updates of registered components through an IBradburyAPIs plugin, gated by settings
 * on a Configuration object and by per-component consent. Starting the plugin sets up application
 * data, copies a default configuration file if none exists, and then listens for other plugins
 * starting. Once an IBradburyAPIs plugin appears and self-update is enabled and not deferred, the
 * plugin subscribes to that plugin's self-update notifications and progress events and asks for
 * applicable updates. A notification for a component that is listed under the update-service
 * registry key and approved in configuration leads to fetching applicable updates, matching them
 * by release id and applying them. Progress events fill the static ApplicableUpdates and
 * AppliedUpdates and signal the shared static _AutoResetEvent, which the notification handler
 * waits on. The IUpdate members read and change the enable, defer-until and consent settings of
 * the configuration object.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Update.Configurations;
using Torritix.Client.Framework.Plugin.Update.Contract;
using Torritix.Client.Framework.Plugin.Update.Contract.Common;
using Torritix.Client.Framework.Plugin.Update.Contract.Configurations;
using Torritix.DCF.UA.Bradbury.API.Interfaces;
using Torritix.DCF.UA.Bradbury.API.Models;
using Microsoft.Win32;

using Application = Torritix.DCF.UA.Bradbury.API.Models.ApplicationInfo;
using UAPIEnums = Torritix.DCF.UA.Bradbury.APIs.Enums;

using ApplicationData = Torritix.Client.Framework.Plugin.Update.Contract.Configurations.ApplicationData;

namespace Torritix.Client.Framework.Plugin.Update
{
	[Plugin("{01393c0e-6baf-4ac6-9243-72ab5352da14}", "UpdatePlugin", Version = "1.0.0.0",
		Description = "RalveZa Self Update Plugin Configuration")]
	[Descriptor(Description = "RalveZa Self Update Plugin Configuration")]
	[Publisher(Name = "Torritix Inc.", Website = "https://www.torritix.com",
		Support = "This plugin implements IUpdate Plugin.")]
	[PublishedInterface(typeof(IUpdate))]
	[PluginRequires(Id = "{ccf985cd-2aaa-4048-94d9-ba515206dd0f}", AllowDynamicResolving = true)]
	[DependencyKnownTypes(typeof(IBradburyAPIs))]
	public class UpdatePlugin : BaseAgentPlugin, IUpdate
	{
		/// <summary>
		/// Starts signaled. The notification handler resets it before a request and then waits for
		/// a progress event to set it. Because it is static, every instance of this plugin shares
		/// it.
		/// </summary>
		private static AutoResetEvent _AutoResetEvent = new(true);
		public const string PLUGIN_ID = "{01393c0e-6baf-4ac6-9243-72ab5352da14}";
		private const string PLUGIN_NAME = "UpdatePlugin";
		private const string PLUGIN_VERSION = "1.0.0.0";
		private const string PLUGIN_DESCRIPTION = "RalveZa Self Update Plugin Configuration";
		private const string PUBLISHER_COMPANY = "Torritix Inc.";
		private const string PUBLISHER_WEBSITE = "https://www.torritix.com";
		private const string PUBLISHER_SUPPORT = "This plugin implements IUpdate Plugin.";
		private const string BRADBURY_API_PLUGIN_ID = "{ccf985cd-2aaa-4048-94d9-ba515206dd0f}";
		private const string BRADBURY_API_PLUGIN_VERSION = "5.1.0.10";
		private static ConcurrentDictionary<int, UpdateUserConsent> configuredApplications = new();
		private static string Owner = "RalveZa Self Update Plugin";
		/// <summary>
		/// Built once from a fresh Guid when the class is first used, so every request in that run
		/// carries the same id.
		/// </summary>
		private static string ClientRequestID ="DO_SelfUpdatePlugin " + Guid.NewGuid().ToString();
        /// <summary>
        /// Identifies this plugin to IBradburyAPIs in every GetApplicableUpdatesDataAsync and
        /// ApplyUpdatesAsync call.
        /// </summary>
        private static Application bradburyAppInfo = new(Owner, "1.0.0", false);
		/// <summary>
		/// Static, so it holds whatever the last plugin-start handling stored; it is cleared on
		/// stop.
		/// </summary>
		private static IBradburyAPIs bradburyAPIs = null;
		/// <summary>
		/// Written by GetProgressUpdate from a progress event, and read by the notification handler
		/// after its wait ends.
		/// </summary>
		private static ExtendedApplicableUpdatesData ApplicableUpdates {get; set;}
		private static ExtendedUpdatesApplyResult AppliedUpdates {get; set;}
		private readonly IAgent _Agent;
		private IConfiguration configuration;
		/// <summary>
		/// Each subkey under this key may carry a ComponentID value; a component counts as enabled
		/// for self-update when any subkey's value equals its id.
		/// </summary>
		private const string UPDATE_SERVICE_REGISTRATION_KEYPATH = @"SOFTWARE\TORRITIX\UpdateService\Service\UpdateRegistration";
		private const string RALVEZA_KEYPATH = @"SOFTWARE\TORRITIX\RalveZa\";


		[ExcludeFromCodeCoverage]
		public UpdatePlugin(IAgent agent) : base(agent, PLUGIN_NAME)
		{
          _Agent = agent;
		}

		/// <summary>
		/// Subscribes to PluginsStarted first so that a later IBradburyAPIs start is seen. Setup
		/// runs only while configuration is null, so starting the same instance again skips it.
		/// </summary>
		protected override void OnPluginStarting()
		{
			try
			{
				_Agent.PluginManager.PluginsStarted += PluginManagerOnPluginStarted;

				/* Initial one-time configuration setup */
				if(configuration == null)
				{
					new ApplicationDataSetup().Initialize(_Agent);
					// Puts the packaged default in place before Configure is pointed at
					// PlugInConfigFile, so a first run has a file there.
					CopyDefaultConfiguration();
					new ConfigurationFile<Configuration>().Configure(ApplicationData.PlugInConfigFile);
					configuration = new Configuration();
				}
				base.OnPluginStarting();
			}
			catch (Exception ex)
			{
				Log.Error("OnPluginStarting threw Error: "+ ex.Message + " ");
				// Rethrows after logging so the failure still reaches the caller of
				// OnPluginStarting.
				throw;
			}

		}
		
		protected override void OnPluginStopping()
		{
			// Detaches both IBradburyAPIs handlers and the PluginsStarted handler, swallowing any
			// exception so that base.OnPluginStopping still runs.
			try{
				if(bradburyAPIs != null){
					bradburyAPIs.RaiseProgressChangedEvent -= BradburyAPIs_RaiseOperationProgressChangedAgentEvent;
					bradburyAPIs.SelfUpdateNotification -= BradburyAPIs_SelfUpdateNotificationEvent;
				}

				_Agent.PluginManager.PluginsStarted -= PluginManagerOnPluginStarted;
			}
			catch (Exception){}
			finally
			{ 
				// Cleared even when detaching fails, so the notification handler's bradburyAPIs !=
				// null check then sees no service.
				bradburyAPIs = null; 
			}



			base.OnPluginStopping();
		}

				 #region " Event handling"
	 	 		/// <summary>
		/// Handles the PluginStarted event of the PluginManager.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="args"> The <see cref="PluginsStartedEventArgs"/> instance containing the event data.</param>
		private void PluginManagerOnPluginStarted(object sender, PluginsStartedEventArgs args)
		{

			// Nothing to do when the event carries no changed plugins.
			if (args?.ChangedPlugins == null || !args.ChangedPlugins.Any())
			{
				return;
			}

			try
			{
				HandleCommonServicePluginInitialization(args);
			}
			catch (Exception ex)
			{
				// Logged and not rethrown, so a failure here does not escape into the plugin
				// manager's event raise.
				Log.Error(@"OnPluginsStarted threw Error: " + ex.ToString());
			}
		

		}

	
		/// <summary>
		/// Event to get information about the progress and completion of Update and DriverPack operation
		/// </summary>
		/// <param name="sender">Event Handler</param>
		/// <param name="args">EventArgs</param>
		private void BradburyAPIs_RaiseOperationProgressChangedAgentEvent(object sender, OperationProgressChangedEventArgs args)
		{
			// Only final responses are acted on; intermediate progress events are ignored.
			if (args.IsFinalResponse == true)
			{
				if (args.ErrorInfo != null)
				{
					// Both error branches log the same way; they differ only in naming which kind
					// of request failed.
					if (args.ExtendedApplicableUpdatesData != null)
					{
						Log.Error($"{nameof(BradburyAPIs_RaiseOperationProgressChangedAgentEvent)} ExtendedApplicableUpdatesData Exception occurred : {args.ErrorInfo.Code} :: {args.ErrorInfo.Message}");
					}
					else if (args.ExtendedUpdatesApplyResult != null)
					{
						Log.Error($"{nameof(BradburyAPIs_RaiseOperationProgressChangedAgentEvent)} ExtendedUpdatesApplyResult Exception occurred : {args.ErrorInfo.Code} :: {args.ErrorInfo.Message}");
					}
					// Any failed final response, with or without data, ends the wait for a request's result.
					_AutoResetEvent.Set();
					
				}
				else
				{
					// A successful final response goes to GetProgressUpdate, which stores the
					// result and, for applicable-update data, sets the event.
					GetProgressUpdate(args);
				}
			}
		}

		/// <summary>
		/// Declared async void because it is an event handler; the catch keeps exceptions from
		/// escaping it. Three gates must pass before anything is installed: the component id is in
		/// the registry, its configured consent is Approved, and bradburyAPIs is still set.
		/// </summary>
		private async void BradburyAPIs_SelfUpdateNotificationEvent(object sender, SelfUpdateNotificationInfo selfUpdateNotification)
		{
			try{
				Log.Debug("SelfUpdateNotificationEvent: New Update: "+ selfUpdateNotification.CompomentID);
				var isSelfUpdateEnabled = IsSelfUpdateEnabledForComponentIdInRegistry(selfUpdateNotification.CompomentID);
				if(isSelfUpdateEnabled == true){
					var consent = await GetConsent(selfUpdateNotification.CompomentID);
					if(consent == UpdateUserConsent.Unknown){
					}else if(consent == UpdateUserConsent.Approved && bradburyAPIs != null){
						Log.Info("SelfUpdateNotificationEvent: GetApplicableUpdates for "+ selfUpdateNotification.CompomentID);
						// If the service stays Busy through every poll, this notification is
						// dropped.
						var isServiceAvailable = await WaitForBradburyServiceAvailability(bradburyAPIs, nameof(bradburyAPIs.GetApplicableUpdatesDataAsync));
						if(isServiceAvailable) {
							// Refreshes ApplicableUpdates through the progress event, so the final
							// event of this request is awaited before the value is read.
							ApplicableUpdates = null;
							// Reset before the request so that the initial signaled state, or a
							// Set left by an earlier event, cannot release the wait early.
							_AutoResetEvent.Reset();
							await bradburyAPIs.GetApplicableUpdatesDataAsync(ClientRequestID, bradburyAppInfo);	
							// Blocks a pool thread rather than this handler's caller. WaitOne is
							// given no timeout, so the handler stays here until a progress event
							// sets the event.
							await Task.Run(() => _AutoResetEvent.WaitOne());
						
							// Null here means the final event carried an error, or carried data of
							// another type.
							if(ApplicableUpdates != null){
								// Only updates whose ReleaseId equals the notification's ReleaseID
								// are passed on. For example, with three applicable updates and
								// one matching release, one component goes to ApplyUpdatesAsync;
								// an empty list is passed on as well.
								var updateComponents = ApplicableUpdates.PdkUpdates.Where(up => up.ReleaseId == selfUpdateNotification.ReleaseID).ToList();
						
								isServiceAvailable = await WaitForBradburyServiceAvailability(bradburyAPIs, nameof(bradburyAPIs.ApplyUpdatesAsync));
								if(isServiceAvailable) {
									Log.Debug("ApplyUpdatesAsync: "+ ClientRequestID + " Start");
									// The SelfUpdate registry flag is written before the apply
									// call starts.
									SaveSelfUpdateRegistry();
									await bradburyAPIs.ApplyUpdatesAsync(ClientRequestID, bradburyAppInfo, updateComponents);
								}
								Log.Debug("ApplyUpdatesAsync: "+ ClientRequestID + " Done");
							}
						}
					}
				}
			}catch(Exception e){
				Log.Error("BradburyAPIs_SelfUpdateNotificationEvent Error "+ e.Message);
			}
		}

		#endregion " Event handling "
		/// <summary>
		/// Copies the default configuration file to the user configuration.
		/// </summary>
		private void CopyDefaultConfiguration()
		{
			try
			{
				var folderInPC = Path.GetFullPath(ApplicationData.ConfigFolder);
				if (!Directory.Exists(folderInPC))
				{
					Directory.CreateDirectory(folderInPC);
				}

				var configInPC = ApplicationData.GetConfigPathName(ApplicationData.PlugInConfigFile);
				// An existing user file is kept; the default is copied only when no user file
				// exists, and a missing default is logged rather than thrown.
				if (!File.Exists(configInPC))
				{
					var configInPackage = Path.Combine(ApplicationData.InstallFolder, @"Config", ApplicationData.PlugInConfigFile);
					if(!File.Exists(configInPackage)){
						Log.Error("CopyDefaultConfiguration could not find default config file : "+configInPackage);
					}
					else{
						Log.Info("CopyDefaultConfiguration copying default file : "+configInPackage);
						// With overwrite set to false, a file that appears between the check and
						// the copy makes File.Copy throw, which the catch logs and rethrows.
						File.Copy(configInPackage, configInPC, false);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("CopyDefaultConfiguration threw Error: "+ ex.Message + " ");
				throw;
			}
		}

		/// <summary>
		/// Returns true on the first subkey whose ComponentID value, converted to a string, equals
		/// componentID exactly. For example, a DWORD value 42 compares as "42". A missing key, no
		/// match or any registry error gives false.
		/// </summary>
		private bool IsSelfUpdateEnabledForComponentIdInRegistry(string componentID)
		{
			try
			{
				var softwarenameValue = "ComponentID";
				
				using (RegistryKey _RegKey = Registry.LocalMachine.OpenSubKey(UPDATE_SERVICE_REGISTRATION_KEYPATH))
				{
					if(_RegKey != null){
						foreach (string subkeyName in _RegKey.GetSubKeyNames())
						{       
							using (RegistryKey subkey = _RegKey.OpenSubKey(subkeyName))
							{
								if (subkey != null)
								{
									var regValue = subkey.GetValue(softwarenameValue);
									if(regValue != null && Convert.ToString(regValue) == componentID){
										return true;
									}
							}}}
					}
					else{
						return false;
					}	
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.Error("IsSelfUpdateEnabledForComponentIdInRegistry threw Error: "+ ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Handles the plugin started.
		/// </summary>
		/// <param name="args">The <see cref="PluginsStartedEventArgs"/> instance containing the event data.</param>
		private void HandleCommonServicePluginInitialization(PluginsStartedEventArgs args)
		{
			
            // Reacts only when an IBradburyAPIs plugin is among the plugins just started.
            if (!args.ChangedPlugins.OfType<IBradburyAPIs>().Any())
            {
                return;
            }

				// Looked up through the plugin manager rather than taken from the event args, and
				// stored in the shared static field.
				bradburyAPIs = _Agent.PluginManager.FindPluginByType(typeof(IBradburyAPIs), PluginResolution.Any) as IBradburyAPIs;
				if (bradburyAPIs != null)
				{
					/* Check if self update is enabled and then trigger update */
					if(configuration != null && configuration.IsEnabled){
						// A null EnableAt means no deferral; otherwise that time must already be
						// past. For example, after Disable(TimeSpan.FromHours(2)) at 09:00,
						// activation needs a plugin start after 11:00.
						if(configuration.EnableAt == null || configuration.EnableAt < DateTime.Now){
							// Not awaited; its own catch logs any failure.
							ActivateBradburySelfUpdateAsync();
						}
					}
				}
		}
		/// <summary>
		/// Subscribes before the first request so that its progress events reach GetProgressUpdate;
		/// the result of this first request is only stored in ApplicableUpdates.
		/// </summary>
		private async Task ActivateBradburySelfUpdateAsync()
		{
			try{
				if(bradburyAPIs != null){
					bradburyAPIs.SelfUpdateNotification += BradburyAPIs_SelfUpdateNotificationEvent;
					bradburyAPIs.RaiseProgressChangedEvent += BradburyAPIs_RaiseOperationProgressChangedAgentEvent;
					await bradburyAPIs.GetApplicableUpdatesDataAsync(ClientRequestID, bradburyAppInfo);
				}
			}catch(Exception e){
				Log.Error("ActivateBradburySelfUpdateAsync Error: "+ e.Message);
			}
		}
		/// <summary>
		/// Gets the progress update.
		/// </summary>
		/// <param name="e"></param>
		private void GetProgressUpdate(OperationProgressChangedEventArgs e)
		{
			try
			{    
				// Applicable-update data is checked first, so a response carrying both kinds is
				// handled as applicable-update data.
				if (e.ExtendedApplicableUpdatesData != null)
				{ 
					// The as cast yields null when the data is of another type; the event is still
					// set, so a waiting handler is released and finds ApplicableUpdates null.
					var extendedApplicableUpdateData = e.ExtendedApplicableUpdatesData as ExtendedApplicableUpdatesData;
					
					if (extendedApplicableUpdateData != null)
					{
						// Self update specific Code
						ApplicableUpdates = extendedApplicableUpdateData;
					}
					_AutoResetEvent.Set();
				}
				else if (e.ExtendedUpdatesApplyResult != null)
				{
					// Apply results do not set the event; in the shown code nothing waits on them.
					AppliedUpdates = e?.ExtendedUpdatesApplyResult;
					if (AppliedUpdates?.UpdateComponentApplyResultList != null)
					{
						// Only inventory components are logged, one line each with release id,
						// name and return code.
						var InventoryComponents = AppliedUpdates.UpdateComponentApplyResultList.Where(up => up.UpdateComponent.IsInventoryComponent == true);
						foreach (var update in InventoryComponents)
						{
							Log.Info($"{update.UpdateComponent.ReleaseId}: {update.UpdateComponent.Name}, ReturnCode: {update.Code}");
						}
					}
					
				}
			}
			catch (Exception ex)
			{
				{
					Log.Error("GetProgressUpdate Error: "+ ex.Message);
				}

			}
			
		}
		#region bradburyAPI availability
		/// <summary>
		/// Polls CheckServiceStateAsync while the state is Busy, for at most 100 retries. The delay
		/// starts at 1000 ms and grows by 100 ms each time (1000, 1100, up to 10900 ms), about 595
		/// seconds in total before giving up.
		/// </summary>
		private async Task<bool> WaitForBradburyServiceAvailability(IBradburyAPIs bradburyAPIs, string operationName){
			const int ServiceBusyRetrycount = 100;
			const int DelayCounterIncrement = 100;
			
			int RetryServiceBusyCounter = 0;
			int delayCounter = 1000;
			
			var currentProgress = await bradburyAPIs.CheckServiceStateAsync();
			while(currentProgress.ServiceState == UAPIEnums.ServiceStates.Busy && RetryServiceBusyCounter < ServiceBusyRetrycount){
				await Task.Delay(delayCounter);
				currentProgress = await bradburyAPIs.CheckServiceStateAsync();
				RetryServiceBusyCounter++;
				delayCounter += DelayCounterIncrement;
			}
			Log.Info($"{operationName} Number of retries to check if Bradbury API Service is busy due to operation in progress {RetryServiceBusyCounter} current service state {currentProgress.ServiceState}");
			// Still Busy after the last retry gives false; any other state, including one reached
			// on the first check, gives true.
			if(currentProgress.ServiceState == UAPIEnums.ServiceStates.Busy){
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Sets the string value SelfUpdate to "true" under RALVEZA_KEYPATH, opened writable. A
		/// missing key is skipped silently, and errors are only logged.
		/// </summary>
		void SaveSelfUpdateRegistry(){
			try
			{
				var softwarenameValue = "SelfUpdate";
				using (RegistryKey _RegKey = Registry.LocalMachine.OpenSubKey(RALVEZA_KEYPATH, true))
				{
					if(_RegKey != null){
						_RegKey.SetValue(softwarenameValue, "true");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("SaveSelfUpdateRegistry Error: "+ ex.Message);
			}
		}

		#region " IUpdate"
		/// <summary>
		/// Like the other IUpdate setters, does nothing while configuration is null and completes
		/// synchronously.
		/// </summary>
		public Task Enable()
		{
			
			if (this.configuration != null) {
				this.configuration.IsEnabled = true;
			}							
			return Task.CompletedTask;
		}

		public Task Disable()
		{
			
			if (this.configuration != null) {
				this.configuration.IsEnabled = false;
				}
			return Task.CompletedTask;
		}

		/// <summary>
		/// EnableAt is what HandleCommonServicePluginInitialization compares with the current time;
		/// this overload measures from now.
		/// </summary>
		public Task Disable(TimeSpan disableFor)
		{
			if (this.configuration != null) {
			   this.configuration.EnableAt = DateTime.Now.Add(disableFor);
			}
			return Task.CompletedTask;
		}

		public Task Disable(DateTime disableUntil)
		{
			if (this.configuration != null) {
				this.configuration.EnableAt = disableUntil;
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Overwrites the consent of every existing entry and adds none, so ids without an entry
		/// still read as Unknown.
		/// </summary>
		public Task SetConsent(UpdateUserConsent consent)
		{
			var componentConsents = this.configuration?.ComponentConsent?.Select(x => x).ToList();

			if (componentConsents != null)
			{
				foreach (var componentConsent in componentConsents)
				{
					componentConsent.Consent = consent;
				}
				// The list holds the same entry objects, which were changed in place; the property
				// is then given a new array of them.
				this.configuration.ComponentConsent = componentConsents.ToArray();
			}
		
			return Task.CompletedTask;
		}

		/// <summary>
		/// Updates the matching entry, or adds a new entry when no id matches (a null consent array
		/// counts as empty).
		/// </summary>
		public Task SetConsent(string componentId, UpdateUserConsent consent)
		{
			if(configuration != null){
				var componentConsents = this.configuration.ComponentConsent ?? new ComponentConsent[0];
				// Ids are compared with ordinal string equality; when ids are duplicated, only the
				// first matching entry is changed.
				var selectedComponent = componentConsents.Where(x => x.ComponentId == componentId).FirstOrDefault();
				if(selectedComponent != null){
					selectedComponent.Consent = consent;
					this.configuration.ComponentConsent = componentConsents;
				}else{
						var newConsent = new ComponentConsent { ComponentId = componentId, Consent = consent };
					// Copy and append
					var copy = new ComponentConsent[componentConsents.Length + 1];
					Array.Copy(componentConsents, copy, componentConsents.Length);
					copy[copy.Length-1] = newConsent;

					if (configuration != null)
					{
						this.configuration.ComponentConsent = copy;
					}
				}
			}
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// Returns the first matching entry's consent, or Unknown when configuration, the array or
		/// a matching entry is missing; completes synchronously.
		/// </summary>
		public async Task<UpdateUserConsent> GetConsent(string componentId)
		{
			var consent = this.configuration?.ComponentConsent?.Where(x => x.ComponentId == componentId).FirstOrDefault()?.Consent;

			return consent.HasValue ? consent.Value : UpdateUserConsent.Unknown;
		}

		public async Task<string[]> GetComponentIds()
		{
			// Returned as is, not copied, or null when configuration or the array is null.
			var componentIds = this.configuration?.ComponentIDs;

			return componentIds != null ? componentIds : null;
		}
		#endregion
	}
}
