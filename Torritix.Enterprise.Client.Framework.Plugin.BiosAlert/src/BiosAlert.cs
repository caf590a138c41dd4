/*
 * Turns BIOS events into broadcasts and on-screen notifications. OnActivate creates the WMI
 * listener and subscribes to its two events, and ReceiveSubscriptionData feeds DTP items to the
 * same listener, so both sources reach the same handlers. User messages are parsed and broadcast
 * when the rules say so. They are then shown as a toast unless the registry key in _UpgradeCode
 * exists or the rules disable the alert. Status changes are only ever broadcast, and
 * GetAlertToastNotificationModel chooses between a dialog overlay and a timed toast.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert
{
    /// <summary>
    /// Gets notifications from BIOS via WMI and converts them to <see cref="MessageBase" />. Then sends them to those who are interested.
    /// </summary>
    [PluginInfo("6f2ecb5a-542e-45a3-aab9-05ec2269cd6e",
                "BiosAlert",
                Version = "1.0",
                Description = "Bios Alert Plugin.")]
    public class BiosAlert : Plugin<BiosAlert>, IBiosAlert
    {
        private const int DEFAULT_ALERTS_EXPIRATION = 10; //in seconds
        private const int DEFAULT_ALERTS_SHORT_EXPIRATION = 3; //in seconds
        /// <summary>
        /// Registry key whose presence IsDPMInstalled reports. While the key exists, user-message
        /// toasts are suppressed but broadcasts still happen.
        /// </summary>
        private const string _UpgradeCode = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\C4773E999DC44D6468BDF4283F68B7DF";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BiosAlert));

        private WmiBiosEventListener _wmiBiosEventListener;
        /// <summary>
        /// The rule file behind this instance is loaded once through AlertConfiguration's static
        /// state, not once per instance.
        /// </summary>
        private IAlertConfiguration _alertConfiguration = new AlertConfiguration();

        /// <summary>
        /// Initializes a new instance of the <see cref="BiosAlert"/> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        public BiosAlert(Torritix.Client.Framework.Interfaces.IAgent agent)
            : base(agent)
        {
        }

        /// <summary>
        /// Gets subscription data from DTP Agent.
        /// </summary>
        /// <param name="items">Items carrying subscription data.</param>
        public void ReceiveSubscriptionData(List<StampedDatatypeItem> items)
        {
            try
            {
                // The listener is null before activation and when its constructor threw in
                // OnActivate; in either case the items are dropped.
                _wmiBiosEventListener?.ReceiveSubscriptionData(items);

            }
            catch (Exception e)
            {
                Logger.Error("ReceiveSubscriptionData: Failed", e);
            }
        }

        /// <summary>
        /// Called when the plugin is activated.
        /// </summary>
        protected override void OnActivate()
        {
            try
            {
                Logger.Info("Starting alert...");

                // The listener starts watching WMI inside its constructor. Any exception there is
                // logged below and leaves _wmiBiosEventListener null.
                _wmiBiosEventListener = new WmiBiosEventListener();
                _wmiBiosEventListener.UserMessageArrived += OnUserMessageArrived;
                _wmiBiosEventListener.StatusChangeArrived += _OnStatusChangeArrived;
            }
            catch (Exception e)
            {
                Logger.Error("OnActivate: Failed", e);
            }
        }

        private void OnUserMessageArrived(object sender, ushort[] data)
        {
            try
            {
                Logger.Info("BIOS event: [" + string.Join(", ", data) + "]");
                var alert = MessageBase.ParseData(data);
                
                Logger.Info("Toast [" + alert.GetType().FullName + "].");

                // Broadcasting is decided before and apart from the toast checks, so an alert can
                // be broadcast without being shown, or shown without being broadcast.
                if (_alertConfiguration.ShouldBroadcastAlert(alert))
                {
                    BroadcastEvent(alert);
                }
    
                // IsDPMInstalled runs first and reads the registry on every user message. When it
                // returns true, the configuration is never asked whether the alert is enabled.
                if (!IsDPMInstalled() && _alertConfiguration.IsAlertEnabled(alert))
                {
                    string overrideMessage = _alertConfiguration?.GetStringOverride(alert, CultureInfo.CurrentCulture);

                    // A toast needs text from either the parsed message or the configured
                    // override. When both exist, the override wins through the ternary below.
                    if (string.IsNullOrEmpty(alert.Message) && string.IsNullOrEmpty(overrideMessage))
                    {
                        Logger.Debug($"Toast [{alert.FriendlyName}] was not added because the corresponding message is not found.");
                        return;
                    }

                    ToastNotificationModel notification = GetAlertToastNotificationModel(alert, nameof(IBiosAlert), string.IsNullOrEmpty(overrideMessage) ? alert.Message : overrideMessage);
                    var result = CommandRouter.Get<IToast>().Add(notification);

                    // A failed add is only logged.
                    if (result != ToastAddRemoveResult.Success)
                    {
                        Logger.Info($"Toast [{alert.FriendlyName}] was not added.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception on UserMessage arrived", e);
            }
        }

        private void _OnStatusChangeArrived(object sender, ushort[] data)
        {
            try
            {
                Logger.Info("BIOS event: [" + string.Join(", ", data) + "]");
                var alert = MessageBase.ParseStatusChange(data);

                Logger.Info("Status change event [" + alert.GetType().FullName + "]");

                if (_alertConfiguration.ShouldBroadcastAlert(alert))
                {
                    BroadcastEvent(alert);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception on StatusChange arrived", e);
            }
        }

        private ToastNotificationModel GetAlertToastNotificationModel(MessageBase alert, string contract, string message)
        {
            ToastNotificationModel toast = null;

            // OSD alerts become a dialog overlay with an Esc key and skip the expiry, progress and
            // muting settings entirely.
            if (_alertConfiguration.GetNotificationType(alert) == NotificationType.OSD)
            {
                GenericDialogTemplate overlayTemplate = new GenericDialogTemplate(alert.FriendlyName, contract, message, String.Empty);
                overlayTemplate.AddKey("Overlay_Esc", "Esc");
                toast = overlayTemplate.ToToast();
            }
            else
            {
                bool displayProgressBar = true;
                bool mutingOptions = true;
                TimeSpan expirationTime = TimeSpan.FromSeconds(DEFAULT_ALERTS_EXPIRATION);

                // Traces: a PrivacyAlert gets 3 seconds with both flags false. A BatteryUnknown
                // cause keeps 10 seconds and clears only displayProgressBar. Any other alert keeps
                // 10 seconds with both flags true.
                if (alert is UsttModeChangeAlert ||
                    alert is PrivacyScreenAlert ||
                    alert is PrivacyAlert)
                {
                    mutingOptions = false;
                    displayProgressBar = false;
                    expirationTime = TimeSpan.FromSeconds(DEFAULT_ALERTS_SHORT_EXPIRATION);
                }
                else if (alert.Cause is BatteryAlert.BatteryCause.BatteryUnknown ||
                         alert.Cause is UsbCAlert.UsbCtypeDockCause.UsbCDockFanFailure ||
                         alert.Cause is UsbCAlert.UsbCtypePowerCause.DockCurrentImbalance)
                {
                    displayProgressBar = false;
                }

                // Arguments map by position: displayProgressBar fills canBeMuted and so controls
                // the mute dropdown, and mutingOptions fills needsConfirmation and so controls the
                // OK button.
                toast = new BiosAlertToastTemplate(alert.FriendlyName, contract, expirationTime, message, displayProgressBar, mutingOptions, alert.Url).ToToast();
            }

            return toast;
        }

        private void BroadcastEvent(MessageBase alert)
        {
            Logger.Info("Broadcast " + alert.FriendlyName);

            // Subscribers receive only the friendly name with an empty argument list. A null
            // CommandRouter skips the notification.
            CommandRouter?.NotifyAll(BiosAlertEvent.OnEvent, alert.FriendlyName, new List<NotificationArgument>());
        }

        /// <summary>
        ///    Checks whether DPM is installed
        /// </summary>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private static bool IsDPMInstalled()
        {
            var toReturn = Registry.KeyExists(_UpgradeCode);
            Logger.Info($"IsDPMInstalled={toReturn.ToString()}");
            return toReturn;
        }
    }

    /// <summary>
    /// Builds a timed action-center toast that expires on reboot, with an optional info link, mute
    /// dropdown and OK button.
    /// </summary>
    public sealed class BiosAlertToastTemplate : ActionCenterTemplate
    {
        /// <summary>
        /// A non-null url appends a space and the localized ClickForMoreInfo text to the
        /// description and sets the toast's Url. A null url leaves the description as given.
        /// </summary>
        public BiosAlertToastTemplate(string friendlyName, string contract, TimeSpan expiration, string description, bool canBeMuted, bool needsConfirmation, string url)
            : base(new GenericActionCenterTemplate(friendlyName, contract, string.Empty,
                url == null ? description : $"{description} {StringFinder.FindStringResource("ClickForMoreInfo")}"))
        {
            GenericToastTemplate.Expiry = expiration;
            GenericToastTemplate.ExpiresOnReboot = true;
            if (url != null)
            {
                GenericToastTemplate.Url = url;
            }
            if (canBeMuted)
            {
                // The dropdown defaults to the keep-showing item, so the toast mutes only when the
                // user picks the other item.
                GenericToastTemplate.AddDropdown(string.Empty,
                    GenericToastInputKey.BiadToastAlertMuteKey.ToString(),
                    GenericToastDropdownItemKey.BiadToastAlertMuteNo.ToString(),
                    new[]
                    {
                        (GenericToastDropdownItemKey.BiadToastAlertMuteNo.ToString(),
                            StringFinder.FindStringResource("ContinueToDisplayMessage")),
                        (GenericToastDropdownItemKey.BiadToastAlertMuteYes.ToString(),
                            StringFinder.FindStringResource("DoNotDisplayMessageAgain"))
                    });
            }

            if (needsConfirmation)
            {
                GenericToastTemplate.AddButton("OK", GenericToastAction.TOAST_USER_CONSENT.ToString());
            }
        }
    }
}
