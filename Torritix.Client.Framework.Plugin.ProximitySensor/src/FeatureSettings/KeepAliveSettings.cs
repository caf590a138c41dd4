/*
 * Reads and writes the enabled flag of the no-lock-on-presence feature through three collaborators
 * passed in as dynamic objects, so their member calls bind only at runtime. SetIsEnabled needs the
 * plugin's licence state to be true, reads the current flag through GetIsEnabled, and sends a
 * change only when it differs, blocking until the set task ends. Its failures come back as
 * SettingsChangeResult values.
 */
using System;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Library;

namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.FeatureSettings
{
	public class KeepAliveSettings
	{
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(KeepAliveSettings));

		/// <summary>
		/// Held as dynamic, so a missing member or wrong signature on these objects shows up as an
		/// exception at the call, not at build time.
		/// </summary>
		private readonly dynamic _FeatureListener;
		private readonly dynamic _ClientCallBackLinkManager;
		private readonly dynamic _FeatureEvents;

		/// <summary>
		/// No null checks here; a null argument fails only when a method first uses it.
		/// </summary>
		public KeepAliveSettings(object featureEvents, object featureCallback, object clientBackendLinkManager)
		{
			_FeatureEvents = featureEvents;
			_FeatureListener = featureCallback;
			_ClientCallBackLinkManager = clientBackendLinkManager;
		}

		#region Set Logic 
		public Result SetIsEnabled(bool value)
		{
			string ActionString = (value ? "Enabling" : "Disabling");
			try
			{
				// If State.Value is not a bool, the cast throws and the catch returns
				// ContextSensingClientException.
				if (!((bool)Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Settings.Settings.State.Value))
				{
					// Ignore this setting due to no licence
					return SettingsChangeResult.Fail(FailCode.UnsupportedLicense);
				}
				bool Enable = value;
				// For example, asking for true while the feature already reads true returns
				// Success without calling the backend.
				if (GetIsEnabled() == value)
				{
					return SettingsChangeResult.Success();
				}

				Task setValueTask = _ClientCallBackLinkManager.SetOptionByFeature(
					SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE),
					SettingsWrapper.GetIntelFeatureProperty(SettingsWrapper.IntelFeatureProperty.FeatureEnabled),
					Enable,
					SettingsWrapper.GetIntelSettingAccessType(SettingsWrapper.IntelSettingsAccessType.GLOBAL));

				// A task that is already faulted or canceled returns InvalidValue without waiting
				// on it.
				if (setValueTask.Status == TaskStatus.Faulted || setValueTask.Status == TaskStatus.Canceled)
				{
					return SettingsChangeResult.Fail(FailCode.InvalidValue, new DisplayableValue<string>("Failed to set the value for KeepAlive."));
				}
				// Wait blocks the caller; if the task faults or is canceled while waiting, Wait
				// throws and the catch below builds the failure result.
				setValueTask.Wait();
				if (setValueTask.Status == TaskStatus.RanToCompletion)
				{
					_Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + ActionString + " No Lock On Presence succeeded.");
				}
				else
				{
					_Logger.Info(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + ActionString + " No Lock On Presence failed.");
					return SettingsChangeResult.Fail(FailCode.InvalidValue, new DisplayableValue<string>("Failed to set the value for KeepAlive."));
				}

			}
			catch (Exception ex)
			{
				_Logger.Error(Plugin<ProximitySensor>.Instance.PluginIdentity + " - " + ActionString + " No Lock On Presence failed due to " + Plugin<ProximitySensor>.Instance.ServiceFullName + " exception", ex);
				return SettingsChangeResult.Fail(FailCode.ContextSensingClientException, new DisplayableValue<string>("Failed to set the value for KeepAlive."));
			}
			return SettingsChangeResult.Success();
		}
		#endregion

		#region Core Logic
		public bool GetIsEnabled()
		{
			_FeatureListener.Reset();

			var options = _FeatureEvents.GetOptions(
				_ClientCallBackLinkManager,
				SettingsWrapper.GetIntelFeatureType(SettingsWrapper.IntelFeatureType.NOLOCKONPRESENCE)
			);

			// Only these three result types are read; any other value, including null, counts as
			// disabled.
			if (options is HumanPresenceServiceClient.NoLockOnPresenceFeatures
				|| options is ContextSensingClient.NoLockOnPresenceFeatures
				|| options is Intel.Cst.Client.NoLockOnPresenceFeatures)
			{
				_Logger.Info(string.Format("{0} - No Lock On Presence: {1}", Plugin<ProximitySensor>.Instance.PluginIdentity, (object)options.NLoPEnabled));
				return options.NLoPEnabled;
			}
			return false;
		}
		#endregion
	}
}
