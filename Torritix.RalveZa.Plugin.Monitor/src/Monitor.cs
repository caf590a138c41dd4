/*
 * Collects telemetry data in JSON-file repositories and reports it through the telemetry plugin.
 * Other plugins push error, app-open, setting, UI-event and notification records through the
 * public methods. OnStart binds the persistent settings file and fetches the telemetry service.
 * OnActivate applies configuration policies with retries, seeds display and theme defaults, starts
 * a registry watcher and hooks the scheduler. It then waits for the telemetry plugin to become
 * active before sending the first heartbeat and install telemetry. Each later scheduled heartbeat
 * flushes the stored batches and sends them, but only when telemetry consent is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Torritix.Enterprise.Client.Framework.Scheduler;
using LorveVan;
using LorveVan.ConfigPolicy;
using RalveZa.Environment.Extension;
using RalveZa.Plugin.Monitor.Repository;
using Microsoft.Win32;
using ErrorData = Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents.ErrorData;
using ILog = Torritix.Obviria.Logger.ILog;

namespace RalveZa.Plugin.Monitor
{
	/// <summary>
	/// Monitor Plugin
	/// </summary>
	[PluginInfo("B1C0FFC3-9B59-4F60-9C5E-37E25DD28196", "Monitor", Version = "1.0", Description = "Monitors the state of Torritix Optimizer.")]
    [PluginRequires(Id = "6a396cef-2f8b-43f1-8262-86e237261362", Version = "1.0")]
    [PluginRequires(Id = "2eff626b-fc2f-4940-a9a9-9890920e22a4", Version = "1.0")]
    [PluginRequires(Id = "229a1bea-ea53-4e74-a513-d5d00fdb4c0c", Version = "1.0")]
    public sealed class Monitor : Plugin<Monitor>, Torritix.Enterprise.Client.Framework.Contract.Monitor.IMonitor
	{
		/// <summary>
		/// Forwards to the static error repository and returns its result unchanged.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public bool PushErrorData(string pluginKey, ErrorData errorData)
		{
			return _ErrorDataRepository.PushErrorData(pluginKey, errorData);
		}

		/// <summary>
		/// The repository result is copied into a new List, so the caller gets a snapshot
		/// enumerated at call time rather than a sequence that still reads the repository.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public IEnumerable<ErrorData> GetErrorData(string pluginKey = null)
		{
			return new List<ErrorData>(_ErrorDataRepository.GetErrorData(pluginKey));
		}

		[ExcludeFromCodeCoverage]
		public IEnumerable<string> GetErrorDataKeys()
		{
			return new List<string>(_ErrorDataRepository.GetErrorDataKeys());
		}

		[ExcludeFromCodeCoverage]
		public bool RemoveErrorData(string pluginKey = null)
		{
			return _ErrorDataRepository.RemoveErrorData(pluginKey);
		}

		/// <summary>
		/// Unlike the getters above, the repository sequence is returned as is, without copying.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public IEnumerable<ErrorData> GetErrorDataAndFlushAll(string pluginKey = null, int mostRecent = 0)
		{
			return _ErrorDataRepository.GetErrorDataAndFlushAll(pluginKey, mostRecent);
		}

		[ExcludeFromCodeCoverage]
		public bool PushAppOpenData(AppOpenData appOpenData)
		{
			return _AppOpenDataRepository.PushAppOpenData(appOpenData);
		}

		/// <summary>
		/// Before storing, each of the watched setting names sets a registry init flag to true, but
		/// only when no entry of that name is stored yet. Both lookups must run before the push at
		/// the end: once the entry is stored, the lookup finds it and the flag is left alone. So a
		/// flag flips only on the first push of its name after InitDisplaySettingRoot has reset it
		/// to false.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public bool PushSettingData(SettingData settingData, string parentName="")
		{
			// The HashSet uses the default ordinal, case-sensitive string comparer, so
			// "BasicColorModes" would not match.
			HashSet<string> modeSettingsName = new HashSet<string>() { "basicColorModes", "advancedColorModes" };

			// if dolbyVisionMode does not exist yet then set DolbyVisionModeInited to true
			if (string.CompareOrdinal(settingData.Name, "dolbyVisionMode") == 0)
			{
				if (_SettingDataJsonRepository.GetSettingData(settingData.Name) == null)
				{
					_Logger.Info($"PushSettingData Display DolbyVision Setting not existed, init it");
					RegistryHelper.SetRegKeyBoolean(_RalveZaRegistryKey,
						"DolbyVisionModeInited", true);
				}
			}

			if (modeSettingsName.Contains(settingData.Name))
			{
				if (_SettingDataJsonRepository.GetSettingData(settingData.Name) == null)
				{
					_Logger.Info($"PushSettingData Display Color Mode Setting not existed, init it");
					RegistryHelper.SetRegKeyBoolean(_RalveZaRegistryKey,
						"ColorModesInited", true);
				}
			}

			// parentName defaults to an empty string and is passed through unchanged.
			return _SettingDataJsonRepository.PushSettingData(settingData, parentName);
		}

		[ExcludeFromCodeCoverage]
		public bool RemoveSettingData(string name)
		{
			// Null or empty names are rejected with false, and the repository is not called.
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			return _SettingDataJsonRepository.RemoveSettingData(name);
		}

		[ExcludeFromCodeCoverage]
		public bool PushUiEventData(UiEventData uiEventData)
		{
			return _UiEventDataRepository.PushUiEventData(uiEventData);
		}

		[ExcludeFromCodeCoverage]
		public bool PushNotificationEventData(NotificationData notificationData)
		{
			return _NotificationDataRepository.PushNotificationData(notificationData);
		}

		/// <summary>
		/// Port for DOPluginContainer to update SettingsRepository
		/// </summary>
		/// <param name="settingsName"></param>
		/// <param name="value"></param>
		/// <param name="clientName"></param>
		public void UpdateSetting(SettingsName settingsName, object value, string clientName)
		{
			// Only the client name "belvedor", in any letter case, counts as the command center. Every
			// other name, including an empty one, counts as the UI app. A null clientName throws.
			SettingSource source = clientName.Equals("belvedor", StringComparison.OrdinalIgnoreCase)
									? SettingSource.CommandCenter
									: SettingSource.UIApp;
			_SettingsRepository.UpdateSetting(settingsName, value, source);
		}

		#region Constructor

		/// <summary>
		/// Monitor
		/// </summary>
		/// <param name="agent"></param>
		public Monitor(IAgent agent)
			: base(agent)
		{
			// DO Nothing
		}

		#endregion

		#region OnStart

		/// <summary>
		/// Registers for the telemetry-enable and proximity-sensor activity events that
		/// OnNotification handles. It also captures the telemetry service, which every send method
		/// uses. Persistent settings are configured here, so PersistentSetting can be read in
		/// OnActivate and in everything that runs after it.
		/// </summary>
		protected override void OnStart()
		{
			EnableNotifying(NotifyingActivationMode.Manual,
				new NotifyIncluding(Torritix.Enterprise.Client.Framework.Contract.Telemetry.TelemetryEvent.OnEnable,
									ProximitySensorEvent.OnActivity
									));

			_Telemetry = CommandRouter.Get<ITelemetry>();
			ConfigurePersistentSettings();
		}

		private void ConfigurePersistentSettings()
		{
			// PersistentSetting values are stored in the XML file Monitor.cfg under the local
			// application data path, through a FirstReadLastWriteSelector.
			ConfigManager.Configure(typeof(PersistentSetting),
			new FirstReadLastWriteSelector(new XmlFileStorage(ApplicationData.GetLocalPathName("Monitor.cfg"))));
			_Logger.Debug("Configured persistent settings.");

		}

		#endregion

		#region OnActivate
		/// <summary>
		/// Returns true when there is nothing left to do or the policy was applied, and false to
		/// ask OnActivate for another attempt. The policy value is copied into PersistentSetting
		/// first, so SendConfigPolicyEvent can still report it after the live policy is deleted.
		/// Only Enable maps to true; for example, Disable sets ITelemetryState to false, deletes
		/// the policy and returns true.
		/// </summary>
		private bool ConfigureTelemetryPolicy()
		{
			try
			{

				// Save Telemetry Consent policy setting
				ConfigPolicyValue telemetryPolicyValue = ConfigurationManager.GetConfigPolicy(ConfigPolicyType.TelemetryConsent, ConfigPolicyValue.NotConfigured);
				if (telemetryPolicyValue == ConfigPolicyValue.NotConfigured)
				{
					_Logger.Debug("Telemetry Consent policy not found.");
					return true;
				}

				PersistentSetting.TelemetryConsent = telemetryPolicyValue;

				// Check if a policy is applied
				ISettings settings = CommandRouter.Get<ISettings>();

				// A locked item is unlocked first, so that the SetValue call below can succeed.
				if (settings.GetItem(SettingsName.ITelemetryState).Metadata.IsLocked)
				{
					settings.SetMetadata(SettingsName.ITelemetryState, new SettingsBaseItemMetadata(isLocked: false));
				}

				if (settings.SetValue(SettingsName.ITelemetryState,
						telemetryPolicyValue == ConfigPolicyValue.Enable) is SuccessChangeResult)
				{
					// Apply the policy for the first time.
					_Logger.Info($"Applying initial policy setting. {SettingsName.ITelemetryState}={telemetryPolicyValue}");
					// Deleting the policy makes later activations take the NotConfigured early
					// return, so the value is applied once rather than on every start.
					ConfigurationManager.DeleteConfigPoligy(ConfigPolicyType.TelemetryConsent);
					return true;
				}

				_Logger.Warn($"Failed to configure Telemetry Consent policy.");
				return false;
			}
			catch (Exception ex)
			{
				_Logger.Warn($"Failed to configure Telemetry Consent policy.", ex);
				return false;
			}
		}

		/// <summary>
		/// Mirrors ConfigureTelemetryPolicy for the global notification policy and the
		/// IToastGlobalNotification setting, including the copy into PersistentSetting and the
		/// deletion after a successful apply.
		/// </summary>
		private bool ConfigureNotificationPolicy()
		{
			try
			{
				// Save Notification policy setting
				ConfigPolicyValue notificationPolicyValue = ConfigurationManager.GetConfigPolicy(ConfigPolicyType.GlobalNotification, ConfigPolicyValue.NotConfigured);
				if (notificationPolicyValue == ConfigPolicyValue.NotConfigured)
				{
					_Logger.Debug("Global Notification policy not found.");
					return true;
				}

				PersistentSetting.GlobalNotification = notificationPolicyValue;

				// Check if a policy is applied
				ISettings settings = CommandRouter.Get<ISettings>();

				if (settings.GetItem(SettingsName.IToastGlobalNotification).Metadata.IsLocked)
				{
					settings.SetMetadata(SettingsName.IToastGlobalNotification, new SettingsBaseItemMetadata(isLocked: false));
				}

				if (settings.SetValue(SettingsName.IToastGlobalNotification,
						notificationPolicyValue == ConfigPolicyValue.Enable) is SuccessChangeResult)
				{
					// Apply the policy for the first time.
					_Logger.Info($"Applying initial policy setting. {SettingsName.IToastGlobalNotification}={notificationPolicyValue}");
					ConfigurationManager.DeleteConfigPoligy(ConfigPolicyType.GlobalNotification);
					return true;
				}

				_Logger.Warn($"Failed to configure Global Notification policy.");
				return false;
			}
			catch (Exception ex)
			{
				_Logger.Warn($"Failed to configure Global Notification policy.", ex);
				return false;
			}
		}

		/// <summary>
		/// Seeds the settings repository with the full current settings list on a thread-pool
		/// thread. Exceptions are logged and not rethrown, so the returned task always completes
		/// successfully. OnActivate does not await it.
		/// </summary>
		private Task InitializeSettingsDataAsync()
		{
			return Task.Run(() =>
				{
					try
					{
						_Logger.Info("Try to init setting repository");

						//Retrieve all settingList
						IReadOnlyCollection<SettingsItem> settingsList = CommandRouter.Get<ISettings>()
							.GetItemList();

						//Send all current settings to ISettingsRepository
						_SettingsRepository.InitSettings(settingsList);
						_Logger.Debug($"Setting repository has initialized");
					}
					catch (Exception ex)
					{
						_Logger.Error("InitializeSettingsDataAsync Exception:" + ex.Message, ex);
					}
				}
			);
		}

		/// <summary>
		/// Only the first-start time, the display block and the scheduler hook run synchronously.
		/// The policy loops, the settings seeding and the telemetry activation all continue in the
		/// background, so the plugin is marked Busy before they finish.
		/// </summary>
		protected override void OnActivate()
		{
			var taskConfigureTelemetryPolicy = Task.Run(async () =>
			{
				// Makes up to 5 attempts, with a 1 second delay after each failure, including the
				// last one. If every attempt fails, the task ends after about 5 seconds, so the
				// telemetry activation that waits on it is never blocked indefinitely.
				int MaxRetryCount = 5;
				for (var i = 0; i < MaxRetryCount; i++)
				{
					if (ConfigureTelemetryPolicy())
					{
						_Logger.Info($"ConfigureTelemetryPolicy completed at count:{i}");
						break;
					}
					await Task.Delay(1000);
				}
			});

			var taskConfigureNotificationPolicy = Task.Run(async () =>
			{
				int MaxRetryCount = 5;
				for (var i = 0; i < MaxRetryCount; i++)
				{
					if (ConfigureNotificationPolicy())
					{
						_Logger.Info($"ConfigureNotificationPolicy completed at count:{i}");
						break;
					}
					await Task.Delay(1000);
				}
			});

			// Save first start time if not already saved
			try
			{
				// A default of 0 means the value was never written. The stored value is
				// DateTime.ToBinary of the current UTC time, so every later start reads a nonzero
				// value and keeps the first one.
				long firstStart = RegistryHelper.GetRegKeyLong(_RalveZaRegistryKey, "FirstServiceStartUTCTime", 0);
				if (firstStart == 0)
				{
					RegistryHelper.SetRegKeyLong(_RalveZaRegistryKey, "FirstServiceStartUTCTime", DateTime.UtcNow.ToBinary());
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("Check/Set FirstServiceStartUTCTime registry key failed", ex);
			}

			#region Display
			// An exception here is logged and activation continues, but the steps after the
			// throwing call in this block are skipped, including starting the watcher.
			try
			{
				//Read Headless Setting
				bool headlessMode =
								ConfigurationManager.GetConfigPolicy(ConfigPolicyType.HeadlessMode, ConfigPolicyValue.NotConfigured)
								== ConfigPolicyValue.Enable;

				_Logger.Info($"HeadlessMode: {headlessMode}");

				//Init interfaceTheme setting for new Installation or Factory image staring first time (customization)
				if (!headlessMode)
				{
					InitInterfaceThemeDefaultSetting();
				}

				//Init Display setting root for new Installation or Factory image staring first time (customization)
				bool isDisplayFeatureInstalled = IsDisplayFeatureInstalled();
				// The display root is created whether or not the feature is installed; the
				// installed status only decides its value and visibility.
				InitDisplaySettingRoot(isDisplayFeatureInstalled);

				//Init Registry Watcher
				InitRegistryWatcher();
			}
			catch (Exception ex)
			{
				_Logger.Warn("Send telemetry event failed", ex);
			}
			#endregion

			//scheduler.EventExpired
			if (Scheduler != null)
			{
				// Removing the handler before adding it keeps a single subscription when the
				// plugin is activated again after a deactivation, because OnDeactivate does not
				// unsubscribe it.
				Scheduler.EventExpired -= SchedulerOnEventExpired;
				Scheduler.EventExpired += SchedulerOnEventExpired;
			}

			InitializeSettingsDataAsync();

			//for activate
			var dependencyTasks = new List<Task> { taskConfigureTelemetryPolicy, taskConfigureNotificationPolicy };
			// Not awaited. The method itself waits for both policy tasks, so the policy-driven
			// telemetry state is settled before the first heartbeat and the installer event are
			// sent.
			ActivateTelemetryAsync(dependencyTasks);

			PluginStateInfo = PluginStateInfo.Busy;
			_Logger.Info($"Torritix Optimizer Monitor Activated.");
		}
		#endregion

		#region OnDeactivate
		/// <summary>
		/// The handlers are detached before Stop and Dispose, so no callback reaches a disposed
		/// watcher. The field is then nulled so the next activation creates a new watcher. The
		/// scheduler subscription is left in place and is handled by the remove-then-add in
		/// OnActivate.
		/// </summary>
		protected override void OnDeactivate()
		{
			_Logger.Info($"Torritix Optimizer Monitor deactivating.");

			if (_RalveZatRegistryWatcher != null)
			{
				_RalveZatRegistryWatcher.Error -= RalveZaRegistryWatcherOnError;
				_RalveZatRegistryWatcher.Changed -= RalveZaRegistryWatcherOnChanged;
				_RalveZatRegistryWatcher.Stop();
				_RalveZatRegistryWatcher.Dispose();
				_RalveZatRegistryWatcher = null;
			}

			base.OnDeactivate();

			_Logger.Info($"Torritix Optimizer Monitor Deactivated.");
		}
		#endregion

		/// <summary>
		/// Activate Telemetry Plugin
		/// </summary>
		/// <returns></returns>
		private async Task ActivateTelemetryAsync(List<Task> dependencyTasks = null)
		{
			try
			{
				if (dependencyTasks != null)
				{
					await Task.WhenAll(dependencyTasks);
				}


				//telemetry
				var MaxRetryCount = 3;
				var i = 0;
				// The post-increment tests 0, 1 and 2 against 3, so the logged count runs from 1
				// to 3. A delay also follows the third failed poll before the loop ends.
				while (i++ < MaxRetryCount)
				{
					PluginStateInfo pluginStateInfo = CommandRouter.Get<ITelemetry>().GetPluginState();
					_Logger.Info($"Try to ActivateTelemetry: {pluginStateInfo.State},  Count:{i}");

					if (pluginStateInfo.State == PluginState.Active || pluginStateInfo.State == PluginState.Running)
					{
						if (!PersistentSetting.IsFirstHeartbeatSent)
						{
							// first Heartbeat
							_ = SendScheduledHeartbeatAsync(isFirstHeartBeat: true);
						}

						_ = Task.Run(() =>
						{
							// Becomes true only after a successful send, so a failed send leaves
							// the way open for a later attempt in this process.
							if (!_SendInstallerTelemetryOnce)
							{
								_Logger.Info("Try to send installer telemetry");
								SendInstallerTelemetry();
								_Logger.Info("Send installer telemetry completed");
							}
						});

						break;
					}
					await Task.Delay(_ActivateTelemetryInterval);
				}
			}
			catch (Exception ex)
			{
				_Logger.Warn("ActivateTelemetry failed " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Writes the systemDefault theme only when no interfaceTheme entry is stored, so an
		/// existing value and its source are kept. Failures are logged and not rethrown.
		/// </summary>
		private void InitInterfaceThemeDefaultSetting()
		{
			try
			{
				SettingData settingData = _SettingDataJsonRepository.GetSettingData("interfaceTheme");

				if (settingData != null)
				{
					_Logger.Info($"InterfaceTheme setting exists [{settingData.Value}], [{settingData.Source}], by pass");
					return;
				}

				settingData = new SettingData
				{
					Name = "interfaceTheme",
					Value = "systemDefault",
					Source = SettingSource.DisplayTile,
					Locked = false,
					Visible = true
				};

				bool ret = _SettingDataJsonRepository.PushSettingData(settingData);

				_Logger.Info($"InitInterfaceThemeDefaultSetting - ret: {ret}");
			}
			catch (Exception ex)
			{
				_Logger.Error($"InitInterfaceThemeDefaultSetting failed", ex);
			}
		}

		/// <summary>
		/// Walks Software, then the company key, then RalveZa, then Features under HKLM. Through
		/// the null-conditional chain, any missing level yields a null key instead of an exception.
		/// The result stays false unless the Display value reads as true, and a failure during the
		/// read also leaves it false.
		/// </summary>
		private bool IsDisplayFeatureInstalled()
		{
			bool isDisplayFeatureInstalled = false;
			using (RegistryKey regFeatures = Registry.LocalMachine.OpenSubKey("Software", true)?
				.OpenSubKey("Torritix", false)?
				.OpenSubKey("RalveZa", false)?
				.OpenSubKey("Features", false))
			{
				try
				{
					isDisplayFeatureInstalled = RegistryHelper.GetRegKeyBoolean(regFeatures,
						"Display", false);

					_Logger.Info($"Display feature installed status: {isDisplayFeatureInstalled}");
				}
				catch (Exception ex)
				{
					_Logger.Error($"IsDisplayFeatureInstalled failed", ex);
				}
				finally
				{
					regFeatures?.Close();
				}
			}
			return isDisplayFeatureInstalled;
		}
		/// <summary>
		/// Runs its body only the first time, when no display root is stored. For example, an
		/// installed feature gives Value true and Visible true, and a missing one gives false and
		/// false. Only in that case are both color init registry flags reset to false, which arms
		/// PushSettingData to set each back to true on the first push of its setting name.
		/// </summary>
		private void InitDisplaySettingRoot(bool isDisplayFeatureInstalled)
		{
			try
			{
				SettingData settingData = _SettingDataJsonRepository.GetSettingData("display");

				if (settingData != null)
				{
					_Logger.Info($"Display setting root exists [{settingData.Value}], [{settingData.Source}], by pass");
					return;
				}

				settingData = new SettingData
				{
					Name = "display",
					Value = isDisplayFeatureInstalled,
					Source = SettingSource.DisplayTile,
					Locked = false,
					Visible = isDisplayFeatureInstalled
				};

				_SettingDataJsonRepository.PushSettingData(settingData);
				RegistryHelper.SetRegKeyBoolean(_RalveZaRegistryKey,
					"DolbyVisionModeInited", false);
				RegistryHelper.SetRegKeyBoolean(_RalveZaRegistryKey,
					"ColorModesInited", false);
			}
			catch (Exception ex)
			{
				_Logger.Error($"InitDisplaySettingRoot failed", ex);
			}
		}
		/// <summary>
		/// The handlers are attached before Start, so any change reported after watching begins has
		/// a subscriber. The filter reports both subkey and value changes under the shared RalveZa
		/// key.
		/// </summary>
		private void InitRegistryWatcher()
		{
			_RalveZatRegistryWatcher = new RegistryWatcher(_RalveZaRegistryKey);
			_RalveZatRegistryWatcher.Changed += RalveZaRegistryWatcherOnChanged;
			_RalveZatRegistryWatcher.Error += RalveZaRegistryWatcherOnError;
			_RalveZatRegistryWatcher.Filter = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;
			_RalveZatRegistryWatcher.Start();
		}

		private void RalveZaRegistryWatcherOnError(object sender, ErrorEventArgs e)
		{
			_Logger.Error("RalveZaRegistryWatcherOnError", e.GetException());
		}

		/// <summary>
		/// Sends the uninstall event at most once per process: the flag is set before Send, so a
		/// burst of registry changes produces one event even if that send fails. The install-mode
		/// comparison is ordinal and case-sensitive, so only exactly "remove" matches.
		/// </summary>
		private void RalveZaRegistryWatcherOnChanged(object sender, EventArgs e)
		{
			_Logger.Info("RalveZaRegistryWatcherOnChanged");

			if (_SendUninstallerTelemetryOnce == true)
			{
				return;
			}

			try
			{
				string installMode = ConfigurationManager.GetInstallMode();
				if (string.CompareOrdinal(installMode, "remove") == 0)
				{
					_SendUninstallerTelemetryOnce = true;
					JsonEvent evt = TelemetryEvent.UninstallEvent.CreateUninstallEvent();
					string jsonEvent = evt.Serialize(false);
					_Logger.Debug("jsonEvent: " + jsonEvent);
					ScalarEvent analytics = new ScalarEvent(new EventTag("uninstall"), new EventValue(jsonEvent));
					_Telemetry.Send(analytics);
				}
			}
			catch (Exception ex)
			{
				_Logger.Error($"RalveZaRegistryWatcherOnChanged failed", ex);
			}
		}

		/// <summary>
		/// Sends the configuration policy event at most once, guarded by a persisted flag. The
		/// headless policy is read live, while telemetry and notification come from
		/// PersistentSetting, because the Configure methods delete those live policies after
		/// applying them. The flag is set even when all three are NotConfigured and no event is
		/// sent, and the Send result is not checked. Only an exception before the flag leaves a
		/// later OnEnable free to try again.
		/// </summary>
		private void SendConfigPolicyEvent()
		{
			try
			{
				if (PersistentSetting.IsSentConfigPolicy)
				{
					return;
				}

				ConfigValue<ConfigPolicyValue> telemetryPolicy = PersistentSetting.TelemetryConsent;
				ConfigValue<ConfigPolicyValue> notificationPolicy = PersistentSetting.GlobalNotification;

				ConfigPolicyValue headlessModePolicy = ConfigurationManager.GetConfigPolicy(ConfigPolicyType.HeadlessMode, ConfigPolicyValue.NotConfigured);
				if (headlessModePolicy == ConfigPolicyValue.NotConfigured
					&& telemetryPolicy == ConfigPolicyValue.NotConfigured
					&& notificationPolicy == ConfigPolicyValue.NotConfigured)
				{
					_Logger.Debug("No config policy to send.");
				}
				else
				{
					_Logger.Debug($@"Send config policy event. HeadlessMode ({headlessModePolicy}), TelemetryConsent ({telemetryPolicy}), GlobalNotification ({notificationPolicy}).");

					ComplexEvent analytics = new TelemetryEvent.ConfigPolicyEvent(headlessModePolicy, telemetryPolicy, notificationPolicy);

					_Telemetry.Send(analytics);
				}
				PersistentSetting.IsSentConfigPolicy = true;
			}
			catch (Exception ex)
			{
				_Logger.Error("SendConfigPolicyEvent Exception:" + ex.Message, ex);
			}
		}

		/// <summary>
		/// Does nothing when the registry update time equals the persisted one, meaning this
		/// install state was already reported. A factory image whose factory event is not yet sent
		/// reports factoryInstall. Otherwise the install mode picks install or update, compared
		/// case-insensitively, and anything else, including null, reports modify. For example, mode
		/// "Upgrade" sends the "update" tag.
		/// </summary>
		private void SendInstallerTelemetry()
		{
			try
			{
				var updateDateTime = ConfigurationManager.GetUpdateDateTime();
				_Logger.Debug("UpdateDateTime in registry: " + updateDateTime);
				_Logger.Debug("UpdateDateTime in PersistentSetting: " + (string)PersistentSetting.InstallerUpdateDateTime);
				if (updateDateTime == PersistentSetting.InstallerUpdateDateTime)
				{
					return;
				}

				JsonEvent evt;
				string jsonId;

				if (ConfigurationManager.IsFactory() && !PersistentSetting.IsFactoryEventSent)
				{
					evt = TelemetryEvent.FactoryInstallEvent.CreateFactoryInstallEvent();
					jsonId = "factoryInstall";
				}
				else
				{
					var installMode = ConfigurationManager.GetInstallMode();
					if (string.Compare(installMode, "install", CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
					{
						evt = TelemetryEvent.InstallEvent.CreateInstallEvent();
						jsonId = "install";
					}
					else if (string.Compare(installMode, "upgrade", CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
					{
						evt = TelemetryEvent.UpdateEvent.CreateUpdateEvent();
						jsonId = "update";
					}
					else
					{
						evt = TelemetryEvent.ModifyEvent.CreateModifyEvent();
						jsonId = "modify";
					}
				}

				string jsonEvent = evt.Serialize(false);
				_Logger.Debug("jsonEvent: " + jsonEvent);

				ScalarEvent analytics = new ScalarEvent(new EventTag(jsonId),
					new EventValue(jsonEvent));
				// The persisted time and the flags change only on a successful send, so a failed
				// send is repeated on the next OnEnable or activation.
				if (_Telemetry.Send(analytics))
				{
					_Logger.Debug("Updating InstallerUpdateDateTime in PersistentSetting : " + updateDateTime);
					PersistentSetting.InstallerUpdateDateTime = updateDateTime;
					_SendInstallerTelemetryOnce = true;

					// Set after any successful send on a factory image, so later install changes
					// there fall through to the install-mode branch.
					if (ConfigurationManager.IsFactory())
					{
						PersistentSetting.IsFactoryEventSent = true;
					}
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("SendModularDeployment Exception:" + ex.Message, ex);
			}
		}

		#region HeartbeatMethod
		/// <summary>
		/// The persisted flag makes registration happen once across restarts. HeartBeatEventId is
		/// passed both as the event id and as the day interval, and SchedulerOnEventExpired matches
		/// that same id, so changing the constant changes both.
		/// </summary>
		private void ScheduleHeartbeat()
		{
			if (PersistentSetting.IsHeartbeatScheduled)
			{
				return;
			}

			// Schedule every 30 days at midnight
			TimeSpan timeOfDay = new TimeSpan(0, 0, 0);
			Scheduler.RegisterEveryNumberOfDaysEvent(HeartBeatEventId, HeartBeatEventId, timeOfDay);
			PersistentSetting.IsHeartbeatScheduled = true;

			_Logger.Debug($"Heartbeat scheduled for every {HeartBeatEventId} days at {timeOfDay}.");
		}

		/// <summary>
		/// Flushes stored error data for all keys (passing 10 as mostRecent) into the heartbeat
		/// before sending it. It then notifies other plugins with a OneTimePing type for the first
		/// heartbeat and a Heartbeat type for scheduled ones. The first heartbeat marks itself sent
		/// and schedules the recurring event. Scheduled heartbeats also flush and send the
		/// app-open, settings, UI-event and notification batches.
		/// </summary>
		private Task SendScheduledHeartbeatAsync(bool isFirstHeartBeat = false)
		{
			return Task.Run(() =>
			{
				_Logger.Info($"SendScheduledHeartbeatAsync Sending heartbeat, isFirstHeartBeat: {isFirstHeartBeat}.");
				JsonEvent evt = TelemetryEvent.HeartBeat.CreateHeartBeatEvent();

				// Pad in any errors
				List<ErrorData> errorData =
					new List<ErrorData>(_ErrorDataRepository.GetErrorDataAndFlushAll(null, 10));
				_Logger.Info($"SendScheduledHeartbeatAsync padding error count: {errorData.Count}.");

				foreach (ErrorData error in errorData)
				{
					(evt.Data as TelemetryEvent.HeartBeat)?.Errors.Add(error);
				}

				string jsonEvent = evt.Serialize(false);
				_Logger.Debug("SendScheduledHeartbeatAsync HeartBeatEventJson: " + jsonEvent);

				ScalarEvent analytics = new ScalarEvent(new EventTag(HeartBeatET),
					new EventValue(jsonEvent));

				bool ret = _Telemetry.Send(analytics);
				_Logger.Info($"SendScheduledHeartbeatAsync Sent heartbeat result: {ret}.");

				// The null-conditional skips the notification when CommandRouter is null.
				CommandRouter?.NotifyAll(MonitorEvent.Heartbeat, isFirstHeartBeat ? HeartBeatOneTimePingEventType : HeartBeatEventType, new List<NotificationArgument>());

				if (isFirstHeartBeat)
				{
					_Logger.Info("SendScheduledHeartbeatAsync firstHeart sent, update flag and schedule heartbeat event.");
					// Set after Send whatever its result, so a failed first heartbeat is not
					// resent on a later activation.
					PersistentSetting.IsFirstHeartbeatSent = true;
					// Schedule HeartBeat event
					ScheduleHeartbeat();
					_Logger.Info("SendScheduledHeartbeatAsync Heartbeat event scheduled.");
				}
				else
				{
					_Logger.Info("SendScheduledHeartbeatAsync Try to send AppOpen/Settings/UiEvent/Notification telemetry data.");
					SendAppOpenTelemetry();
					SendSettingsTelemetry();
					SendUiEventTelemetry();
					SendNotificationTelemetryData();
				}
			});
		}

		#endregion

		#region AppOpen & Settings & UiEvent Telemetry
		/// <summary>
		/// The repository is flushed before the consent check, so without consent the batch is
		/// discarded instead of kept for later. 20 is passed as the flush argument.
		/// </summary>
		private void SendAppOpenTelemetry()
		{
			try
			{
				IEnumerable<AppOpenData> telemetryAppOpenDataCache = _AppOpenDataRepository.GetAppOpenDataAndFlushAll(20);

				if (!GetTelemetryConsent())
				{
					_Logger.Warn("SendAppOpenTelemetry - Telemetry Consent not enabled. Flush all AppOpenData only.");
					return;
				}

				_Logger.Info($"SendAppOpenTelemetry appOpen count - {telemetryAppOpenDataCache.Count()}.");

				// A direct cast, so a Data object of any other type throws here. The catch below
				// logs it, and the already-flushed records are not sent.
				JsonEvent evt = TelemetryEvent.AppOpen.CreateJsonEvent();
				((TelemetryEvent.AppOpen)evt.Data).Opens = telemetryAppOpenDataCache.ToList();
				string jsonEvent = evt.Serialize(true);

				_Logger.Debug("SendAppOpenTelemetry - JSON string\n" + jsonEvent);

				ScalarEvent analytics = new ScalarEvent(new EventTag("appOpens"),
					new EventValue(jsonEvent));

				bool ret = _Telemetry.Send(analytics);
				_Logger.Info($"SendAppOpenTelemetry - {ret}.");
			}
			catch (Exception ex)
			{
				_Logger.Error("SendAppOpenTelemetry - Failed.", ex);
			}
		}

		private void SendUiEventTelemetry()
		{
			try
			{
				// ToList enumerates the flush result at once, before the consent check, so the
				// records are removed from the repository whether or not they are sent.
				List<UiEventData> telemetryUiEventDataCache = _UiEventDataRepository.GetUiEventDataAndFlushAll(0).ToList();

				if (!GetTelemetryConsent())
				{
					_Logger.Info("Telemetry Consent not enabled. Flush all UiEventData only");
					return;
				}
				_Logger.Info($"SendUiEventTelemetry uiEvent count - {telemetryUiEventDataCache.Count}.");

				JsonEvent evt = TelemetryEvent.UiEvent.CreateUiEvent();

				foreach (UiEventData uiEvent in telemetryUiEventDataCache)
				{
					(evt.Data as TelemetryEvent.UiEvent)?.UiEvents.Add(uiEvent);
				}

				string jsonEvent = evt.Serialize(false);

				_Logger.Debug("UiEventDataJson: " + jsonEvent);

				ScalarEvent analytics = new ScalarEvent(new EventTag(UiEventET),
					new EventValue(jsonEvent));

				bool ret = _Telemetry.Send(analytics);
				_Logger.Info($"SendUiEventTelemetry - {ret}.");
			}
			catch (Exception ex)
			{
				_Logger.Error("SendUiEventTelemetry failed", ex);
			}
		}

		/// <summary>
		/// Same flush-then-check order as the other batches: 20 is passed to the flush, and without
		/// consent the flushed notifications are dropped.
		/// </summary>
		private void SendNotificationTelemetryData()
		{
			try
			{
				List<NotificationData> notificationDataCache = _NotificationDataRepository.GetNotificationDataAndFlushAll(20).ToList();

				if (!GetTelemetryConsent())
				{
					_Logger.Info("Telemetry Consent not enabled. Flush all notification events only");
					return;
				}

				_Logger.Info($"SendNotificationTelemetryData notification count - {notificationDataCache.Count}.");

				JsonEvent evt = TelemetryEvent.Notification.CreateNotificationEvent();

				foreach (NotificationData notificationData in notificationDataCache)
				{
					(evt.Data as TelemetryEvent.Notification)?.Notifications.Add(notificationData);
				}

				string jsonEvent = evt.Serialize(false);

				_Logger.Debug("NotificationEvent: " + jsonEvent);

				ScalarEvent analytics = new ScalarEvent(new EventTag("notifications"),
					new EventValue(jsonEvent));

				bool ret = _Telemetry.Send(analytics);
				_Logger.Info($"SendNotificationTelemetryData - {ret}.");
			}
			catch (Exception ex)
			{
				_Logger.Error("SendNotificationTelemetryData Failed", ex);
			}
		}

		/// <summary>
		/// The event id is converted through its string form, so a non-numeric id throws
		/// FormatException, which is logged without the exception object. Only the heartbeat id
		/// triggers a send.
		/// </summary>
		private void SchedulerOnEventExpired(object source, PluginSchedulerEventArgs e)
		{
			try
			{
				int eventId = Convert.ToInt32(e.ScheduledEvent.EventID.ToString());

				_Logger.Info($"SchedulerOnEventExpired event - {eventId}.");

				if (eventId == HeartBeatEventId)
				{
					_ = SendScheduledHeartbeatAsync(false);
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("SchedulerOnEventExpired. throw the exception " + ex.Message);
			}
		}
		/// <summary>
		/// Checks consent first, so unlike the batch senders nothing is flushed when consent is
		/// off. It copies the live telemetry and notification setting values and the stored theme
		/// into the repository as UI-app settings, then builds the event from the repository
		/// snapshot and appends the display root. A missing theme or display root is logged, but
		/// the event is still sent.
		/// </summary>
		private void SendSettingsTelemetry()
		{
			try
			{
				if (!GetTelemetryConsent())
				{
					_Logger.Info("SendSettingsTelemetry: Telemetry Consent not enabled. Skip");
					return;
				}

				ISettings settings = CommandRouter.Get<ISettings>();
				SettingsItem telemetryState = settings.GetItem(SettingsName.ITelemetryState);
				_SettingsRepository.UpdateUIAppSetting(telemetryState.Name.Invariant, telemetryState.Value);

				SettingsItem globalNotification = settings.GetItem(SettingsName.IToastGlobalNotification);
				_SettingsRepository.UpdateUIAppSetting(globalNotification.Name.Invariant, globalNotification.Value);

				SettingData interfaceTheme = _SettingDataJsonRepository.GetSettingData("interfaceTheme");
				if (interfaceTheme != null)
				{
					_SettingsRepository.UpdateUIAppSetting(interfaceTheme.Name, interfaceTheme.Value);
				}
				else
				{
					_Logger.Error($"SendSettingsTelemetry: Unable to fetch interfaceTheme setting");
				}

				JsonEvent evt = TelemetryEvent.Settings.CreateSettingsEvent(_SettingsRepository.GetSettings());

				SettingData display = _SettingDataJsonRepository.GetSettingData("display");
				if (display != null)
				{
					if (evt.Data is TelemetryEvent.Settings settingEvt)
					{
						settingEvt.ModuleSettings.Add(display);
					}
					else
					{
						_Logger.Error($"SendSettingsTelemetry: Unable to push display setting");
					}
				}
				else
				{
					_Logger.Error($"SendSettingsTelemetry: Unable to fetch display setting");
				}

				string jsonEvent = evt.Serialize(false);
				_Logger.Debug("SettingsEventDataJson: " + jsonEvent);

				ScalarEvent analytics = new ScalarEvent(new EventTag(SettingsET),
					new EventValue(jsonEvent));

				_Telemetry.Send(analytics);
			}
			catch (Exception ex)
			{
				_Logger.Error("SendSettingsTelemetry failed", ex);
			}
		}

		/// <summary>
		/// OnEnable sends the config policy event before the installer event. The proximity branch
		/// needs an exact, case-sensitive eventType match of ProximitySensorDisabledTemporarily,
		/// and it writes an activity log entry rather than telemetry.
		/// </summary>
		protected override void OnNotification(Guid eventId, string source, string eventType,
			IReadOnlyList<NotificationArgument> args)
		{
			_Logger.Info($"Received notification {eventId}");

			if (eventId == Torritix.Enterprise.Client.Framework.Contract.Telemetry.TelemetryEvent.OnEnable)
			{
				SendConfigPolicyEvent();
				SendInstallerTelemetry();
			}
			else if (eventId == ProximitySensorEvent.OnActivity && String.Equals(eventType, nameof(ProximitySensorStatus.ProximitySensorDisabledTemporarily)))
			{
				//send perf feed activity when PS is disabled temporarily.
				_Logger.ActivityNormal(PerformanceFeedStatus.Disabled,
					"PerfFeed_Feature_Title_ProximitySensor",
					"PROXIMITY SENSOR",
					"PerfFeed_ProximitySensor_Disabled",
					"Sensor disabled temporarily while connected to external monitor");
			}
		}

		/// <summary>
		/// Returns true only when the setting value is a boxed bool true. A null value, a value of
		/// another type, or an exception all give false, so the senders treat an unreadable setting
		/// as no consent.
		/// </summary>
		private bool GetTelemetryConsent()
		{
			// Check if a policy is applied
			try
			{
				ISettings settings = CommandRouter.Get<ISettings>();
				object telemetryValue = settings.GetValue(SettingsName.ITelemetryState);

				if (telemetryValue is bool value)
				{
					_Logger.Info($"GetTelemetryConsent: [{value}]");
					return value;
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("GetTelemetryConsent failed", ex);
			}

			return false;
		}
		#endregion

		#region DataField

		private ITelemetry _Telemetry;

		private static readonly ILog _Logger = LogManager.GetLogger(typeof(Monitor));
		private static readonly string _DOProductId = "RalveZa";

		// Flags to ensure installer and uninstaller telemetry are sent only once.
		private bool _SendInstallerTelemetryOnce;
		private bool _SendUninstallerTelemetryOnce;

		/// <summary>
		/// Opened writable once at type initialization and shared by every instance, the watcher
		/// and the registry flag writes. It is null if any level of the path is missing.
		/// </summary>
		private static RegistryKey _RalveZaRegistryKey = Registry.LocalMachine.OpenSubKey("Software", true)?
			.OpenSubKey("Torritix", true)?
			.OpenSubKey("RalveZa", true);

		private static RegistryWatcher _RalveZatRegistryWatcher = null;
		/// <summary>
		/// The 30 second wait between telemetry plugin state polls in ActivateTelemetryAsync.
		/// </summary>
		private static readonly TimeSpan _ActivateTelemetryInterval = new TimeSpan(0, 0, 0, 30);

		/// <summary>
		/// Serves as both the scheduler event id and the heartbeat interval in days.
		/// </summary>
		private const int HeartBeatEventId = 30;
		private readonly string HeartBeatET = "heartbeat";
		private readonly string HeartBeatEventType = "Heartbeat";
		private readonly string HeartBeatOneTimePingEventType = "OneTimePing";

		private readonly string UiEventET = "uiEvents";

		private readonly string SettingsET = "settings";

		/// <summary>
		/// Every repository is static, with one JSON file each under local application data. The
		/// public push methods and the heartbeat flushes therefore work on the same stores for the
		/// life of the process.
		/// </summary>
		private static readonly INotificationDataRepository _NotificationDataRepository =
			new NotificationDataJsonRepository(ApplicationData.GetLocalPathName("TelemetryNotificationData.json"));
		private static readonly IErrorDataRepository _ErrorDataRepository =
			new ErrorDataJsonRepository(ApplicationData.GetLocalPathName("TelemetryErrorData.json"));

		private static readonly ISettingsRepository _SettingsRepository = new SettingsRepository(ApplicationData.GetLocalPathName("TelemetrySettings.json"));
		private static readonly IAppOpenDataRepository _AppOpenDataRepository = new AppOpenDataJsonRepository(ApplicationData.GetLocalPathName("TelemetryAppOpenData.json"));
		private static readonly IUiEventDataRepository _UiEventDataRepository = new UiEventDataJsonRepository(ApplicationData.GetLocalPathName("TelemetryUiEventData.json"));
		private static readonly ISettingDataRepository _SettingDataJsonRepository = new SettingDataJsonRepository(ApplicationData.GetLocalPathName("TelemetrySettingData.json"));

		#endregion

	}
}
