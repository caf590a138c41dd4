/*
 * Drives the user consent screen shown as a takeover page. The constructor checks its dependencies
 * and wires two commands. Enabling records consent in the configuration, broadcasts a
 * UserPresenceDetectionPayload(true) on WeakReferenceMessenger.Default and then hides the takeover
 * page, while cancelling only hides it. Failures are logged and reported as an
 * ExceptionHandlingPayload on the same messenger, which MainViewModel turns into an error page
 * once it is active. The log itself may be null.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.ViewModels
{
    using Constants = Torritix.UUE.PresenceDetectionPlugin.UI.Constants.PresenceDetectionPluginConstants;
    using System;
    using System.Windows;
    using CommunityToolkit.Mvvm.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using Torritix.UUE.CoreCommon.Exceptions;
    using Torritix.UUE.CoreCommon.PresenceDetection.Models;
    using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
    using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
    using Torritix.UUE.PresenceDetectionPlugin.UI.TakeOverScreenPlugins;
    using Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Interfaces;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;

    /// <summary>
    /// User Consent View Model
    /// </summary>
    public class UserConsentViewModel : IUserConsentViewModel
    {
        /// <summary>
        /// Read only in the constructor, to copy the sensor type.
        /// </summary>
        private readonly IPresenceDetectionSettings _presenceDetectionSettings;

        /// <summary>
        /// Hides the takeover page at the end of both the enable and the cancel path.
        /// </summary>
        private readonly IShowPluginManager _showPluginManager;

        /// <summary>
        /// Holds the UserConsentAgreed flag that the enable path writes.
        /// </summary>
        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;

        private readonly ILog _log;
        [Obsolete("Obsolete")]
        public UserConsentViewModel(
            IPresenceDetectionSettings presenceDetectionSettings,
            IShowPluginManager showPluginManager,
            IPresenceDetectionConfiguration presenceDetectionConfiguration,
            ILog log)
        {
            // The log is stored before any null checks and may be null, which is why every log
            // call in this class uses ?..
            this._log = log;
            _log?.Info($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - Constructor - Enter");
            // The three remaining dependencies are required: a null one throws
            // ArgumentNullException at once, before any command is created.
            this._presenceDetectionSettings = presenceDetectionSettings ?? throw new ArgumentNullException(nameof(presenceDetectionSettings));
            this._showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            this._presenceDetectionConfiguration = presenceDetectionConfiguration ?? throw new ArgumentNullException(nameof(presenceDetectionConfiguration));

            //// Load commands
            this.EnableButtonCommand = new RelayCommand(OnEnableButtonClick);
            // Both commands are RelayCommands built without a CanExecute delegate, so they always
            // report that they can execute.
            this.CancelButtonCommand = new RelayCommand(OnCancelButtonClick);

            this.UPDFeature = string.Empty;
            // Copied once at construction; a later change to UpdSensorType is not reflected in
            // this property.
            this.SensorType = presenceDetectionSettings.UpdSensorType;
            _log?.Info($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - Constructor - Exit");
        }

        #region Public Methods

        /// <summary>
        /// Gets or sets Enable button command.
        /// </summary>
        public IRelayCommand EnableButtonCommand { get; set; }


        /// <summary>
        /// Gets or sets Cancel button command.
        /// </summary>
        public IRelayCommand CancelButtonCommand { get; set; }

        /// <summary>
        /// Gets or sets UPD feature
        /// </summary>
        public string UPDFeature { get; set; }

        /// <summary>
        /// Gets or sets sensor type
        /// </summary>
        public string SensorType { get; set; }

        /// <summary>
        /// Record the user consent, announce that presence detection is enabled and close the Take Over Plugin.
        /// </summary>
        [Obsolete("Obsolete")]
        public void OnEnableButtonClick()
        {
            try
            {
                this._log?.Info($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - {nameof(OnEnableButtonClick)} - Enter");
                // Consent is stored first. If writing it throws, the payload is not sent and the
                // page stays open, so this method never announces enabling without stored consent.
                this._presenceDetectionConfiguration.UserConsentAgreed = true;
                // Announces the enable to any recipient registered for
                // UserPresenceDetectionPayload on the default messenger.
                WeakReferenceMessenger.Default.Send(new UserPresenceDetectionPayload(true));
                // Reached only after the consent write and the send have both succeeded.
                this._showPluginManager.HideTakeoverPlugin();
                this._log?.Info($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - {nameof(OnEnableButtonClick)} - Exit");
            }
            catch (SettingsNotFoundException e)
            {
                // The separate catch only gives this case its own log text; both branches forward
                // the message as an ExceptionHandlingPayload so the error page can be shown.
                this._log?.Error($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - {nameof(OnEnableButtonClick)} - raised SettingsNotFoundException - {e}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(e.Message));
            }
            catch (Exception e)
            {
                // Every other exception is caught here too, so a failure in the enable path never
                // reaches the command caller.
                this._log?.Error($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - {nameof(OnEnableButtonClick)} - raised an exception in EnableWithCameraBasedDetection - {e}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(e.Message));
            }
        }

        /// <summary>
        /// Close Take Over Plugin
        /// </summary>
        [Obsolete("Obsolete")]
        public void OnCancelButtonClick()
        {
            try
            {
                // Log entries from this method carry the label OnBackButtonClick rather than the
                // method's own name.
                this._log?.Info($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - OnBackButtonClick - Enter");
                this._showPluginManager.HideTakeoverPlugin();
                this._log?.Info($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - OnBackButtonClick - Exit");
            }
            catch (SettingsNotFoundException e)
            {
                // Only SettingsNotFoundException is caught here; any other exception from
                // HideTakeoverPlugin propagates to whoever invoked the command.
                this._log?.Error($"{Constants.LayerName} - {nameof(UserConsentViewModel)} - OnBackButtonClick - raised SettingsNotFoundException - {e}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(e.Message));
            }
        }
        #endregion
    }
}
