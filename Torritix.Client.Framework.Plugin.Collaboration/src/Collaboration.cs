/*
 * Runs a collaboration plugin that ties its own settings to the touchpad and privacy settings
 * reached through the command router. Activation subscribes to settings events and starts two
 * background tasks. One task sets whether the hardware mute notification setting is accessible.
 * The other, only when the touchpad plugin is Active or Busy, copies the touchpad's lock and value
 * onto State, reading the touchpad item through a retrying helper. Value changes to State are
 * forwarded to the touchpad State, and metadata changes on State and Touchpad are mirrored into
 * each other.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Collaboration;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Settings;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace RalveZa.Plugin.Collaboration
{
    [PluginInfo("4585421B-AE94-43A1-95F8-6A20C16F2C69", "Collaboration", Version = "1.0", Description = "Collaboration Plugin.")]
    public sealed class Collaboration : Plugin<Collaboration>, ICollaboration
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Collaboration));

        /// <summary>
        /// Set only while one metadata change is being mirrored to the other setting, so that a
        /// change raised back for the other name during that call is not mirrored again and the two
        /// names don't bounce updates between each other.
        /// </summary>
        private bool IsSyncMetaBetweenStateAndTouchpad; 

        [ExcludeFromCodeCoverage]
        public Collaboration(IAgent agent) : base(agent) { }

        /// <summary>
        /// Supplies two handlers: a static one for the plugin's own Settings and a proxy one for
        /// the items in ProxySettings.ItemArray.
        /// </summary>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true),
                new ProxySettingsHandler(ProxySettings.ItemArray)
            };
        }

        protected override void OnActivate()
        {
            // Each handler is removed before it is added, so activating more than once never
            // attaches a handler twice.
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanging += PluginSettings_ValueChanging;

            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;

            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
            PluginSettings.MetadataChanged += PluginSettings_MetadataChanged;

            // Stays null when no touchpad interface is routed, and then the migration below is
            // skipped.
            PluginStateInfo = Plugin<Collaboration>.Instance.CommandRouter?.Get<ICollaborationTouchpad>()?.GetPluginState();

            // Runs in the background after a one second wait, so OnActivate returns without
            // waiting for the privacy check.
            Task.Run(async () => {
                await Task.Delay(1000);

                var privacy = CommandRouter?.Get<IPrivacy>();
                // The notification setting is accessible only when privacy is missing or disabled,
                // or when it does not support camera or microphone privacy.
                bool isPrivacyUnsupported = privacy == null || privacy.GetPluginState().State == PluginState.Disabled || !privacy.IsCameraOrMicrophonePrivacySupported();

                PluginSettings.SetMetadata(new SettingsName("TouchpadHWMuteNotification"), metadata: new SettingsBaseItemMetadata(isAccessible: isPrivacyUnsupported));
            });


            if (PluginStateInfo == PluginStateInfo.Active || PluginStateInfo == PluginStateInfo.Busy)
            {
                Task.Run(MigrateLockedStateAndValueForStateAndTouchpadAsync);
            }
        }

        protected override void OnDeactivate()
        {
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
        }

        [ExcludeFromCodeCoverage]
        private void PluginSettings_ValueChanging(object sender, ValueChangingEventArgs e) { }

        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            _Logger.Info($"{nameof(PluginSettings_ValueChanged)}: LastPart {e.Name.LastPart}, ValueFrom {e.ValueFrom}, ValueTo {e.ValueTo}");
            // Forwards State only when the new value parses as a bool, so a ValueTo of "True" sets
            // the touchpad State to true and anything that does not parse is ignored.
            if (e.Name.LastPart == nameof(Settings.State) && bool.TryParse(e.ValueTo.ToString(), out bool value))
            {
                Instance.CommandRouter.Get<ISettings>()?.SetValue("ICollaborationTouchpad.State", value); // Enable/Disable is a statusflag, not a setting.
            }
        }
        private void PluginSettings_MetadataChanged(object sender, MetadataChangedEventArgs e)
        {
            var metaData = e.Metadata;
            switch (e.Name.LastPart)
            {
                case nameof(Settings.State):
                    if (!IsSyncMetaBetweenStateAndTouchpad)
                    {
                        IsSyncMetaBetweenStateAndTouchpad = true;
                        Instance.CommandRouter.Get<ISettings>()?.SetMetadata("ICollaboration.Touchpad", metaData);
                        IsSyncMetaBetweenStateAndTouchpad = false;
                    }
                    break;
                case nameof(Settings.Touchpad):
                    if (!IsSyncMetaBetweenStateAndTouchpad)
                    {
                        IsSyncMetaBetweenStateAndTouchpad = true;
                        Instance.CommandRouter.Get<ISettings>()?.SetMetadata("ICollaboration.State", metaData);
                        IsSyncMetaBetweenStateAndTouchpad = false;
                    }
                    break;
            }

        }

        // Migrate existing L1 Lock/Value to L2 able to settings have this period 
        private async Task MigrateLockedStateAndValueForStateAndTouchpadAsync()
        {
            // Migrates only when State and the touchpad item differ in lock or value.
            SettingsItem touchpadSettingsFromTouchPad = await RetryGetSettingsItem("ICollaboration.Touchpad");
            bool newValue = (bool)touchpadSettingsFromTouchPad.Value.Invariant;
            if (((SettingsBaseItemMetadata)Settings.State.GetMetadata()).IsLocked != touchpadSettingsFromTouchPad.Metadata.IsLocked
                || (bool)Settings.State.Value != newValue)
            {
                // The && binds before the ||, so State stays locked if it is locked and false, or
                // if the touchpad is locked. For example, State locked and true with the touchpad
                // unlocked gives false.
                bool isLock = ((SettingsBaseItemMetadata)Settings.State.GetMetadata()).IsLocked && (bool)Settings.State.Value == false || touchpadSettingsFromTouchPad.Metadata.IsLocked;

                // Decoupled between ICollaboration and ICollaborationTouchpad, is adding metadata enable/disable from ICollaborationTouchpad
                if (newValue != (bool)Settings.State.Value)
                {
                    // The two values differ here, so one of them is false and the result is always
                    // false.
                    bool newValue2 = newValue && (bool)Settings.State.Value;
                    // State is unlocked before its value is written, and the final lock from
                    // isLock is applied after the write.
                    Instance.CommandRouter.Get<ISettings>()?.SetMetadata("ICollaboration.State", new SettingsBaseItemMetadata(isLocked: false));
                    Instance.CommandRouter.Get<ISettings>()?.SetValue("ICollaboration.State", newValue2);
                }

                Instance.CommandRouter.Get<ISettings>()?.SetMetadata("ICollaboration.State", new SettingsBaseItemMetadata(isLocked: isLock));
            }
        }

        private async Task<SettingsItem> RetryGetSettingsItem(string settingName, int retryCount = 10)
        {
            // Allows up to 11 attempts with i running from 10 down to 0. Each failure while i > 0
            // waits one second, and continue drops to the i-- condition.
            int i = retryCount;
            do
            {
                try
                {
                    // A null result, when no settings interface is routed, is returned at once
                    // without a retry.
                    return Instance.CommandRouter.Get<ISettings>()?.GetItem(settingName);
                }
                catch (Exception ex)
                {
                    if (i > 0)
                    {
                        // Logs 0 on the first failure and 9 on the last one that is retried.
                        _Logger.Debug($"{retryCount - i} Retry to ISettings.GetItem -- {settingName}");
                        await Task.Delay(1000);
                        continue;
                    }
                    // Reached when the attempt made with i at 0 fails; the original exception is
                    // logged and rethrown.
                    _Logger.Error($"Some error occurred while attempting to get a setting -- {settingName}.", ex);
                    throw;
                }
            } while (i-- > 0);
            throw new Exception("Failed to ISetting.GetItem");
        }
    }
}
