/*
 * Backs the Power page: on creation it decides whether the takeover screen view model should show
 * or hide its screen, and afterwards it reacts to messenger messages. The decision uses the
 * configuration's module-enabled flag and its TakeoverScreenDisplayed flag, which it also sets so
 * the takeover is opened only once. A PowerToggleUpdated message reruns the same decision with the
 * message's flag, and an ExceptionHandlingPayload message opens a fixed plugin page by ID.
 */
namespace Torritix.UUE.PowerPlugin.UI.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Messaging;
    using Torritix.Client.Framework.UX.WPF;
    using Torritix.UUE.CoreCommon.PresenceDetection.Models;
    using Torritix.UUE.PowerPlugin.UI.Configurations;
    using Torritix.UUE.PowerPlugin.UI.Events;
    using Torritix.UUE.PowerPlugin.UI.Interfaces;
    using Torritix.UUE.PowerPlugin.UI.TakeoverScreen.Interfaces;
    using Torritix.UUE.UICommon.Controls;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Windows;

    /// <summary>
    /// Get ViewModel of Power
    /// </summary>
    public class PowerViewModel : ObservableRecipient, IPowerViewModel
    {
        #region Private Fields

        private IPowerConfiguration _powerConfiguration;
        private readonly IConsole _console;
        private Visibility _takeoverScreenVisibility;
        private readonly IShowPluginManager _showPluginManager;
        private readonly IPowerTakeoverScreenViewModel _iPowerTakeoverScreenViewModel;
        #endregion

        /// <summary>
        /// Init PowerViewModel.
        /// </summary>
        public PowerViewModel(IPowerConfiguration powerConfiguration,
            IConsole console, IShowPluginManager showPluginManager, IPowerTakeoverScreenViewModel iPowerTakeoverScreenViewModel)
        {
            // Setting IsActive to true makes ObservableRecipient call OnActivated, so the handlers
            // are registered before the fields below are assigned; they only read those fields
            // when a message arrives.
            IsActive = true;
            _console = console ?? throw new ArgumentNullException(nameof(console));
            _powerConfiguration = powerConfiguration ?? throw new ArgumentNullException(nameof(powerConfiguration));
            _showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            _iPowerTakeoverScreenViewModel = iPowerTakeoverScreenViewModel ?? throw new ArgumentNullException(nameof(iPowerTakeoverScreenViewModel));
            InitializeTakeoverScreenVisibility(powerConfiguration.ModuleEnabled);
        }

        /// <summary>
        /// Gets and sets visibility of Power takeover screen.
        /// </summary>
        public Visibility TakeoverScreenVisibility
        {
            get
            {
                return _takeoverScreenVisibility;
            }

            set
            {
                SetProperty(ref _takeoverScreenVisibility, value);
            }
        }

        /// <summary>
        /// Initialize take over screen visibility.
        /// </summary>
        /// <param name="pluginStatus">Plugin status.</param>
        private void InitializeTakeoverScreenVisibility(bool pluginStatus)
        {
            // An enabled module always hides the takeover screen and leaves
            // TakeoverScreenDisplayed untouched.
            if (pluginStatus)
            {
                _iPowerTakeoverScreenViewModel.TakeoverScreenVisibility = Visibility.Collapsed;
                return;
            }
            // For a disabled module the takeover is shown only once: with the flag false it opens
            // the plugin page, shows the screen and sets the flag to true, so the next call with
            // false takes the else branch and hides it.
            if (!_powerConfiguration.TakeoverScreenDisplayed)
            {
                _showPluginManager.ShowPluginById("{781182CF-C2CF-4A86-9B58-FD9F69F80C3C}");
                _iPowerTakeoverScreenViewModel.TakeoverScreenVisibility = Visibility.Visible;
                _powerConfiguration.TakeoverScreenDisplayed = true;
            }
            else
            {
                _iPowerTakeoverScreenViewModel.TakeoverScreenVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Register messages.
        /// </summary>
        protected override void OnActivated()
        {
            // The recipient is passed back as r, so the handlers call into this view model;
            // PowerToggleUpdated reruns the visibility decision.
            IMessengerExtensions.Register<PowerViewModel, PowerToggleUpdated>(base.Messenger, this, (PowerViewModel r, PowerToggleUpdated m) =>
            {
                r.OnPowerToggleUpdated(m);
            });
            IMessengerExtensions.Register<PowerViewModel, ExceptionHandlingPayload>(base.Messenger, this, (PowerViewModel r, ExceptionHandlingPayload m) =>
            {
                r.ShowErrorMessage(m);
            });
        }

        /// <summary>
        /// Displays error message on exception.
        /// </summary>
        /// <param name="m">Exception payload.</param>
        public void ShowErrorMessage(ExceptionHandlingPayload m)
        {
            // The payload contents are not read; every such message opens the same plugin page.
            _showPluginManager.ShowPluginById("{56956F6E-A430-4D1F-A6A5-55A3F52CF119}");
        }

        /// <summary>
        /// Handle the OnPowerToggleUpdated event.
        /// </summary>
        /// <param name="message">Power toggled payload.</param>
        private void OnPowerToggleUpdated(PowerToggleUpdated message)
        {
            // A true flag hides the takeover screen; false shows it only if it was never shown
            // before.
            InitializeTakeoverScreenVisibility(message.IsPowerToggleUpdated);
        }
    }
}
