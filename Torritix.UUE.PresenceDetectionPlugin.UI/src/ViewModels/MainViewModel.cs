/*
 * Main view model for the presence detection UI, covering a sticky banner about an external
 * sensor, a busy flag with a timeout, and routing of errors to an error page. Setting IsActive in
 * the constructor registers handlers on the default messenger, so ExceptionHandlingPayload,
 * PresenceDetectionRefreshSettings and ICSTServiceLoadingPayload messages reach this instance. A
 * loading payload toggles IsProcessing and starts or stops a ten-second timer; if the timer fires
 * while still busy, the view model clears the flag and raises the error page itself. Banner
 * visibility is recomputed from settings and configuration, and closing the banner persists that
 * it was shown.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.UI.ViewModels
{
    using Constants = Torritix.UUE.PresenceDetectionPlugin.UI.Constants.PresenceDetectionPluginConstants;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using Torritix.UUE.CoreCommon.Exceptions;
    using Torritix.UUE.CoreCommon.PresenceDetection.Models;
    using Torritix.UUE.PresenceDetectionPlugin.Core.Interfaces;
    using Torritix.UUE.PresenceDetectionPlugin.UI.Configuration;
    using Torritix.UUE.PresenceDetectionPlugin.UI.Interfaces;
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;
    using Torritix.Client.Framework.UX.WPF.Controls;
    using Languages = Torritix.UUE.PresenceDetectionPlugin.UI.Languages.Resources;
    using Timer = System.Timers.Timer;
    using Torritix.UUE.PresenceDetectionPlugin.UI.TakeOverScreenPlugins;

    /// <summary>
    /// ObservableRecipient registers the handlers when IsActive turns true and unregisters them
    /// when it turns false; with the parameterless base constructor its Messenger is
    /// WeakReferenceMessenger.Default.
    /// </summary>
    public class MainViewModel : ObservableRecipient, IMainViewModel
    {
        private readonly IPresenceDetectionSettings _presenceDetectionSettings;

        private readonly IShowPluginManager _showPluginManager;

        private readonly IPresenceDetectionConfiguration _presenceDetectionConfiguration;

        private readonly ILog _log;

        /// <summary>
        /// Created in the constructor but started only when a loading payload reports work in
        /// progress.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Timeout in milliseconds: 10000 ms gives ten seconds of busy state before the timer
        /// reports an error.
        /// </summary>
        private const int Timer_Interval = 10000;
        /// <summary>
        /// Opened through the shell by OpenWebUrl.
        /// </summary>
        private const string LearnMoreLink = "https://www.support.example/kbdoc/000226259/";
        /// <summary>
        /// Starts as the localized title from the language resources.
        /// </summary>
        private string _presenceDetectionPluginTitle = Languages.TITLE;

        private ICommand _presenceDetectionLoadedCommand;

        private bool _isProcessing = false;

        private ICommand _progressingTextBlockLoadedCommand;

        /// <summary>
        /// Defaults to Visible, the first Visibility member, until RefreshSettings runs; if
        /// RefreshSettings throws in the constructor, the banner keeps that default.
        /// </summary>
        private Visibility _stickyBannerVisibility;

        private ICommand _stickyBannerCloseCommand;

        private ICommand _openWebPageCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="presenceDetectionSettings">Presence detection settings</param>
        /// <param name="showPluginManager">Show Plugin Manager</param>
        /// <param name="presenceDetectionConfiguration">Presence Configuration</param>
        /// <param name="log">Log</param>
        public MainViewModel(
            IPresenceDetectionSettings presenceDetectionSettings,
            IShowPluginManager showPluginManager,
            IPresenceDetectionConfiguration presenceDetectionConfiguration,
            ILog log)
        {
            this._log = log;
            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - Constructor - Enter");
            // These checks sit outside the try block, so a null dependency throws
            // ArgumentNullException to the caller instead of being routed to the error page.
            this._presenceDetectionSettings = presenceDetectionSettings ?? throw new ArgumentNullException(nameof(presenceDetectionSettings));
            this._showPluginManager = showPluginManager ?? throw new ArgumentNullException(nameof(showPluginManager));
            this._presenceDetectionConfiguration = presenceDetectionConfiguration ?? throw new ArgumentNullException(nameof(presenceDetectionConfiguration));
            try
            {
                this.ProgressingTextBlockLoadedCommand = new RelayCommand<object>(this.OnProgressRingTextBlockLoadedCommand);

                this.StickyBannerCloseCommand = new RelayCommand(this.StickyBannerClose);

                this.OpenWebPageCommand = new RelayCommand(this.OpenWebUrl);

                // Activation must come before RefreshSettings. It calls OnActivated, which
                // registers the messenger handlers, so an ExceptionHandlingPayload sent from the
                // catch below already reaches ShowErrorMessage.
                this.IsActive = true;

                // Must run on the UI thread: InitializeTimer captures the current synchronization
                // context, and TaskScheduler.FromCurrentSynchronizationContext throws
                // InvalidOperationException when there is none, which this try block does not
                // catch.
                this.InitializeTimer();

                RefreshSettings();

                this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - Constructor - Exit");
            }
            catch (SettingsNotFoundException e)
            {
                // Only a failed settings lookup is handled; the error goes to the log and, through
                // the messenger, to this instance's own ShowErrorMessage.
                this._log?.Error($"{Constants.LayerName} - {nameof(MainViewModel)} - Constructor raised an exception. - {e}");
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload(e.Message));
            }
        }

        #region Public Methods

        /// <inheritdoc/>
        public string PresenceDetectionPluginTitle
        {
            get
            {
                return this._presenceDetectionPluginTitle;
            }

            set
            {
                this.SetProperty(ref this._presenceDetectionPluginTitle, value);
            }
        }

        /// <inheritdoc/>
        public ICommand PresenceDetectionLoadedCommand
        {
            get
            {
                return this._presenceDetectionLoadedCommand;
            }

            set
            {
                this.SetProperty(ref this._presenceDetectionLoadedCommand, value);
            }
        }

        /// <inheritdoc/>
        public bool IsProcessing
        {
            get => this._isProcessing;
            set
            {
                // Every assignment is logged, including one that leaves the value unchanged.
                this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)}- {nameof(this.IsProcessing)} set to {value}");
                this.SetProperty(ref this._isProcessing, value);
                this.OnPropertyChanged(nameof(IsProcessing));
            }
        }

        /// <inheritdoc/>
        public ICommand ProgressingTextBlockLoadedCommand
        {
            get
            {
                return this._progressingTextBlockLoadedCommand;
            }

            set
            {
                this.SetProperty(ref this._progressingTextBlockLoadedCommand, value);
            }
        }

        /// <inheritdoc/>

        public Visibility StickyBannerVisibility
        {
            get
            {
                return this._stickyBannerVisibility;
            }

            set
            {
                this._stickyBannerVisibility = value;
                this.SetProperty(ref this._stickyBannerVisibility, value);
                this.OnPropertyChanged(nameof(StickyBannerVisibility));
            }
        }

        /// <inheritdoc/>
        public ICommand StickyBannerCloseCommand
        {
            get
            {
                return this._stickyBannerCloseCommand;
            }

            set
            {
                this.SetProperty(ref this._stickyBannerCloseCommand, value);
            }
        }

        /// <inheritdoc/>
        public ICommand OpenWebPageCommand
        {
            get
            {
                return this._openWebPageCommand;
            }

            set
            {
                this.SetProperty(ref this._openWebPageCommand, value);
            }
        }

        #endregion

        #region Private Methods

        /// <inheritdoc/>
        protected override void OnActivated()
        {
            // Each handler is registered with this instance as the recipient and receives it back
            // as r, so the lambdas capture nothing.
            this.Messenger.Register<MainViewModel, ExceptionHandlingPayload>(this, (r, m) => r.ShowErrorMessage(m));
            this.Messenger.Register<MainViewModel, PresenceDetectionRefreshSettings>(this, (r, m) => r.RefreshSettings(m));
            this.Messenger.Register<MainViewModel, ICSTServiceLoadingPayload>(this, (r, m) => r.ShowHideProgress(m));
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        private void ShowErrorMessage(ExceptionHandlingPayload message)
        {
            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - {nameof(this.ShowErrorMessage)} - Enter");
            // The payload's message is not used; every error payload leads to the same fixed
            // plugin id being shown.
            this._showPluginManager.ShowPluginById("{56956F6E-A430-4D1F-A6A5-55A3F52CF119}");
            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - {nameof(this.ShowErrorMessage)} - Exit");
        }

        /// <inheritdoc/>
        public void ShowHideProgress(ICSTServiceLoadingPayload iCSTServiceLoadingPayload)
        {
            this._log?.Info($"{Constants.LayerName}- {nameof(MainViewModel)} - {nameof(this.ShowHideProgress)} - {iCSTServiceLoadingPayload.IsProcessing}");
            // Trace: a payload with true sets IsProcessing and starts the timer. A later payload
            // with false stops the timer within the ten seconds; without one, Timer_Elapsed
            // reports a timeout.
            this.IsProcessing = iCSTServiceLoadingPayload.IsProcessing;
            if (this.IsProcessing)
            {
                this._timer?.Start();
            }
            else
            {
                this.StopTimer();
            }
        }

        [ExcludeFromCodeCoverage]
        private void StopTimer()
        {
            // Stop is called only on a running timer.
            if (this._timer.Enabled)
            {
                this._timer?.Stop();
            }
        }

        [ExcludeFromCodeCoverage]
        private void InitializeTimer()
        {
            // Captured here so that timer callbacks, which arrive on thread-pool threads, can be
            // moved back onto the thread that built this view model.
            TaskScheduler synchronizationContext = TaskScheduler.FromCurrentSynchronizationContext();
            var cancellationTokenSource = new CancellationTokenSource();

            this._timer = new Timer();
            // AutoReset keeps its default of true, so the timer fires every ten seconds until it
            // is stopped.
            this._timer.Interval = Timer_Interval;
            // Each Elapsed event schedules Timer_Elapsed as a task on the captured scheduler, so
            // the property change and messenger send inside it run on the UI thread.
            this._timer.Elapsed += (o, s) =>
                Task.Factory.StartNew(() => this.Timer_Elapsed(o, s), cancellationTokenSource.Token, TaskCreationOptions.None, synchronizationContext);
        }

        [ExcludeFromCodeCoverage]
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Still being busy when the interval elapses means no completion payload arrived in
            // time; if the flag is already false, the tick does nothing.
            if (this.IsProcessing)
            {
                this._log?.Info($"{Constants.LayerName}- {nameof(MainViewModel)} - {nameof(this.Timer_Elapsed)} - Error in Proximity settings service");
                // The flag is cleared and the timer stopped before the error is sent, so no
                // further tick repeats the report.
                this.IsProcessing = false;
                this.StopTimer();
                // Received by this instance's own ExceptionHandlingPayload handler, which shows
                // the error page.
                WeakReferenceMessenger.Default.Send(new ExceptionHandlingPayload("Error in ICST Service"));
            }
        }

        [ExcludeFromCodeCoverage]
        private void OnProgressRingTextBlockLoadedCommand(object obj)
        {
            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - {nameof(this.OnProgressRingTextBlockLoadedCommand)} - Enter");
            // The command parameter must be a UXTextBlock; anything else, including null, returns
            // without focusing and without writing the exit log.
            if (obj is not UXTextBlock textBlock)
            {
                return;
            }

            // Focusable is set first because Focus has no effect on an element that cannot take
            // focus.
            textBlock.Focusable = true;
            textBlock.Focus();

            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - {nameof(this.OnProgressRingTextBlockLoadedCommand)} - Exit");
        }

        /// <inheritdoc/>
        public void RefreshSettings(PresenceDetectionRefreshSettings refreshSettingse)
        {
            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - {nameof(PresenceDetectionRefreshSettings)}- - Enter");

            // Only this exact, case-sensitive setting name triggers a recompute; every other
            // refresh message is ignored.
            if (refreshSettingse.SettingName == "IProximitySensor.SensorCategory")
            {
                this.RefreshSettings();
            }

            this._log?.Info($"{Constants.LayerName} - {nameof(MainViewModel)} - {nameof(PresenceDetectionRefreshSettings)}- - Exit");
        }

        private void RefreshSettings()
        {
            // Visible only when an external sensor is connected and the banner has not yet been
            // dismissed. For example, connected true with displayed false gives Visible, while
            // displayed true gives Collapsed whatever the sensor state.
            this.StickyBannerVisibility = this._presenceDetectionSettings.IsExternalSensorConnected && !this._presenceDetectionConfiguration.StickyBannerNotificationDisplayed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void StickyBannerClose()
        {
            // Persisting the flag before collapsing means later calls to RefreshSettings keep the
            // banner collapsed, even while the sensor stays connected.
            this._presenceDetectionConfiguration.StickyBannerNotificationDisplayed = true;
            this.StickyBannerVisibility = Visibility.Collapsed;
        }

        private void OpenWebUrl()
        {
            // Setting UseShellExecute to true lets the shell open the address with its default
            // handler; without the shell, Process.Start would treat the address as a file to
            // execute and fail.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(LearnMoreLink) { UseShellExecute = true });
        }

        #endregion
    }
}
