/*
 * Drives a WPF page that lists a user's software entitlements and shows their download and install
 * progress. It asks the agent communication service for the entitlement list and splits it into an
 * installable collection and a guidance (non-installable) collection. As the agent raises download
 * and install status events, it updates each item's progress button. Loading the view captures the
 * UI SynchronizationContext, subscribes once to four agent events, and calls InitializeUI, which
 * shows a failure message, a progress bar or the lists; the same path reruns on several agent
 * events. Two id lists, installing and installed, drive the batch "completed" text, and a cancel
 * list keeps stale download-started updates from overwriting a cancel. Expander open or closed
 * choices are stored as integers in the current user's registry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.ThickClient.Plugin.DataMod;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using Torritix.Digital.Delivery.ThickClient.Plugin.Views;
using BELVEDOR.ThickClient.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels
{
    /// <summary>
    /// The D3EntitlementViewModel.
    /// </summary>
    public class D3EntitlementViewModel : ObservableRecipient, ID3EntitlementViewModel
    {
        /// <summary>
        /// The log.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The plugin manager.
        /// </summary>
        private readonly IPluginManager _pluginManager;

        /// <summary>
        /// The show plugin manager.
        /// </summary>
        private readonly IShowPluginManager _showPluginManager;

        /// <summary>
        /// The d3AgentCommunicationService.
        /// </summary>
        private readonly ID3AgentCommunicationService _d3AgentCommunicationService;

        #region Progress Page parameters

        /// <summary>
        /// The progress visible.
        /// </summary>
        private Visibility _progressVisible;

        /// <summary>
        /// The application lists visible.
        /// </summary>
        private Visibility _appListsVisible;

        /// <summary>
        /// The failure message visible.
        /// </summary>
        private Visibility _failureMsgVisible;

        /// <summary>
        /// The no application message visible.
        /// </summary>
        private Visibility _noAppMsgVisible;

        /// <summary>
        /// The install all button visible.
        /// </summary>
        private Visibility _installAllButtonVisible;

        /// <summary>
        /// The _synchronization context.
        /// </summary>
        private SynchronizationContext _synchronizationContext;

        /// <summary>
        /// Subscribed to events
        /// </summary>
        private bool _subscribedToEvents;

        /// <summary>
        /// The _install all button can execute
        /// </summary>
        private bool _installAllButtonCanExecute;

        /// <summary>
        /// The entitlement list visible
        /// </summary>
        private Visibility _entitlementListVisible;

        /// <summary>
        /// The guidance list visible
        /// </summary>
        private Visibility _guidanceListVisible;

        #endregion Progress Page parameters

        #region Progress Page list parameters

        /// <summary>
        /// Collection of Software Entitlements.
        /// </summary>
        private ObservableCollection<SoftwareEntitlement> _entitlements = new ObservableCollection<SoftwareEntitlement>();

        /// <summary>
        /// Collection of NonInstallable Entitlements.
        /// </summary>
        private ObservableCollection<SoftwareEntitlement> _nonInstallableEntitlements = new ObservableCollection<SoftwareEntitlement>();

        /// <summary>
        /// List of Entitlements being Installed.
        /// </summary>
        private readonly List<Guid> _installingEntitlements = new List<Guid>();

        /// <summary>
        /// List of Entitlements which have been Installed
        /// </summary>
        private readonly List<Guid> _installedEntitlements = new List<Guid>();

        /// <summary>
        /// The entitlement text
        /// </summary>
        private string _entitlementHeaderText = string.Empty;

        /// <summary>
        /// The guidance text
        /// </summary>
        private string _guidanceHeaderText = string.Empty;

        /// <summary>
        /// The list of entitlements with Canceled Downloads.
        /// </summary>
        private List<Guid> _canceledDownloadList = new List<Guid>();
        #endregion Progress Page list parameters

        #region Generic Parameters

        /// <summary>
        /// The current theme.
        /// </summary>
        private ColorThemeType? _currentTheme = ColorThemeType.Light;

        /// <summary>
        /// The XYCompletedVisibility
        /// </summary>
        public Visibility _xYCompletedVisibility = Visibility.Hidden;

        /// <summary>
        /// The IsShowInstallableSoftware
        /// </summary>
        private Visibility _isShowInstallableSoftware = Visibility.Collapsed;

        /// <summary>
        /// The IsShowNonInstallableSoftware
        /// </summary>
        private Visibility _isShowNonInstallableSoftware = Visibility.Collapsed;

        /// <summary>
        /// The install all button normal content text
        /// </summary>
        private string _installAllButtonNormalContentText = string.Empty;

        /// <summary>
        /// The install x applications
        /// </summary>
        private string _installXApplications = string.Empty;

        /// <summary>
        /// The xycompleted
        /// </summary>
        private string _xYCompleted = string.Empty;

        #endregion Generic Parameters

        /// <summary>
        /// Initializes a new instance of the <see cref="D3EntitlementViewModel"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="showPluginManager">The _show Plugin Manager.</param>
        /// <param name="pluginManager">The _plugin Manager.</param>
        /// <param name="d3AgentCommunicationService">The d3 Agent Communication Service.</param>
        public D3EntitlementViewModel(ILog log, IShowPluginManager showPluginManager, IPluginManager pluginManager, ID3AgentCommunicationService d3AgentCommunicationService)
        {
            // Precondition: log must be non-null, because the next line and several later methods
            // call it without a null check.
            this._log = log;
            this._log.Debug("D3EntitlementViewModel - Constructor Enter.");
            this._showPluginManager = showPluginManager;
            this._pluginManager = pluginManager;
            this._d3AgentCommunicationService = d3AgentCommunicationService;
            // Loaded is an async command so the view's load hook can await InitializeUI; Unloaded
            // only detaches the theme handler.
            this.LoadedCommand = new AsyncRelayCommand(this.OnViewLoaded);
            this.UnLoadedCommand = new RelayCommand(this.OnViewUnLoaded);
            // CanExecute returns the cached flag _installAllButtonCanExecute. That flag is
            // recomputed only in SendInstallButtonChangedInUiTread, and the button re-queries it
            // only when that method raises NotifyCanExecuteChanged.
            this.InstallAllButton = new AsyncRelayCommand(this.OnInstallAllButtonClicked, this.CanInstallAllButtonExecute);
            // The same command instance is exposed under a second property, so bindings to either
            // one run the same handler and share one CanExecute state.
            this.InstallAllButtonClicked = this.InstallAllButton;
            this.HelpCommand = new RelayCommand(this.ShowHelpView);
            // Each of the four expander commands writes 0 for collapsed or 1 for expanded to the
            // user's registry preference, which LoadExpanderUserSelection reads back.
            this.EntitlementExpanderExpandedCommand = new RelayCommand(this.OnEntitlementExpanderExpanded);
            this.EntitlementExpanderCollapsedCommand = new RelayCommand(this.OnEntitlementExpanderCollapsed);
            this.GuidanceExpanderExpandedCommand = new RelayCommand(this.OnGuidanceExpanderExpanded);
            this.GuidanceExpanderCollapsedCommand = new RelayCommand(this.OnGuidanceExpanderCollapsed);
            this._log.Debug("D3EntitlementViewModel - Constructor Exit.");

            // Initial texts come from resources. XYCompleted holds the unformatted resource until
            // the first count update formats it with the installed and total numbers.
            this.InstallAllButtonNormalContentText = Resources.InstallButtonUninstalledAllText;
            this.InstallXApplications = Resources.InstallXApplicationsText;
            this.XYCompleted = Resources.XYCompletedText;
            this.EntitlementHeaderText = Resources.EntitlementsListHeaderText;
            this.GuidanceHeaderText = Resources.SoftwareGuidanceListHeaderText;

            // Runs while both collections are still empty, so when no preference is stored both
            // expanders start collapsed; GetEntitlementList calls it again once items exist.
            this.LoadExpanderUserSelection();
        }


        /// <summary>
        /// The OnColorThemeChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnColorThemeChanged(object sender, ColorThemeType? e)
        {
            // Ignores the event argument and re-reads the installed theme; a null theme becomes
            // the enum's default value through GetValueOrDefault.
            this.CurrentTheme = ResourceManager.CurrentlyInstalledColorUIThemeType.GetValueOrDefault();
        }

        /// <summary>
        /// Gets or sets the current theme.
        /// </summary>
        public ColorThemeType? CurrentTheme
        {
            get { return this._currentTheme; }
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one; the same rule holds for every property below.
            set { SetProperty(ref this._currentTheme, value); }
        }

        /// <summary>
        /// Gets or sets the loaded command.
        /// </summary>
        public ICommand LoadedCommand { get; set; }

        /// <summary>
        /// Gets or sets the un loaded command.
        /// </summary>
        public ICommand UnLoadedCommand { get; set; }

        /// <summary>
        /// Gets the install all button clicked.
        /// </summary>
        public AsyncRelayCommand InstallAllButton { get; }

        /// <summary>
        /// Gets or sets the install all button clicked.
        /// </summary>
        public ICommand InstallAllButtonClicked { get; set; }

        /// <summary>
        /// Gets or sets the entitlement expanded.
        /// </summary>
        public ICommand EntitlementExpanded { get; set; }

        /// <summary>
        /// Gets the user Expanded command for Software
        /// </summary>
        public ICommand EntitlementExpanderExpandedCommand { get; }

        /// <summary>
        /// Gets the user Collapsed command for Software.
        /// </summary>
        public ICommand EntitlementExpanderCollapsedCommand { get; }

        /// <summary>
        /// Gets the user Expanded command for Guidance
        /// </summary>
        public ICommand GuidanceExpanderExpandedCommand { get; }

        /// <summary>
        /// Gets the user Collapsed command for Guidance.
        /// </summary>
        public ICommand GuidanceExpanderCollapsedCommand { get; }

        /// <summary>
        /// Gets or sets the help command.
        /// </summary>
        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Gets or sets the entitlement list visible.
        /// </summary>
        public Visibility EntitlementListVisible
        {
            get { return this._entitlementListVisible; }
            // Shown by GetEntitlementList when at least one installable item exists, and hidden by
            // InitializeUI and by the progress state.
            set { SetProperty(ref this._entitlementListVisible, value); }
        }

        /// <summary>
        /// Gets or sets the guidance list visible.
        /// </summary>
        public Visibility GuidanceListVisible
        {
            get { return this._guidanceListVisible; }
            // Shown only when the guidance collection has at least one item after a load.
            set { SetProperty(ref this._guidanceListVisible, value); }
        }

        /// <summary>
        /// Gets or sets the progress visible.
        /// </summary>
        public Visibility ProgressVisible
        {
            get { return this._progressVisible; }
            // ProgressVisible, AppListsVisible, FailureMsgVisible and NoAppMsgVisible are set
            // together as the page's states: failure, refreshing, list, or no applications.
            set { SetProperty(ref this._progressVisible, value); }
        }

        /// <summary>
        /// Gets or sets the application lists visible.
        /// </summary>
        public Visibility AppListsVisible
        {
            get { return this._appListsVisible; }
            // Visible when either collection has items after a load; otherwise the no-application
            // message is shown instead.
            set { SetProperty(ref this._appListsVisible, value); }
        }

        /// <summary>
        /// Gets or sets the failure message visible.
        /// </summary>
        public Visibility FailureMsgVisible
        {
            get { return this._failureMsgVisible; }
            // Starts each InitializeUI pass as Visible and stays so unless the agent is reachable
            // and the list or progress state replaces it.
            set { SetProperty(ref this._failureMsgVisible, value); }
        }

        /// <summary>
        /// Gets or sets the no application message visible.
        /// </summary>
        public Visibility NoAppMsgVisible
        {
            get { return this._noAppMsgVisible; }
            // Visible only when a completed load leaves both collections empty.
            set { SetProperty(ref this._noAppMsgVisible, value); }
        }

        /// <summary>
        /// Gets or sets the install all button visible.
        /// </summary>
        public Visibility InstallAllButtonVisible
        {
            get => this._installAllButtonVisible;
            // Read when the Install All CanExecute flag is computed, so setting it does not
            // refresh the button on its own; a later SendInstallButtonChangedInUiTread call is
            // needed.
            set => SetProperty(ref this._installAllButtonVisible, value);
        }

        /// <summary>
        /// Gets or sets the xycompleted visible.
        /// </summary>
        public Visibility XYCompletedVisibility
        {
            get => this._xYCompletedVisibility;
            // Shown during a batch and after a load with installable items; the text it controls
            // is XYCompleted.
            set => SetProperty(ref this._xYCompletedVisibility, value);
        }

        /// <summary>
        /// Gets or sets the installable software visibility.
        /// </summary>
        public Visibility IsShowInstallableSoftware
        {
            get => this._isShowInstallableSoftware;
            // A Visibility value despite the name, set by LoadExpanderUserSelection from the
            // stored preference or from whether the list has items.
            set => SetProperty(ref this._isShowInstallableSoftware, value);
        }

        /// <summary>
        /// Gets or sets the non installable software visibility.
        /// </summary>
        public Visibility IsShowNonInstallableSoftware
        {
            get => this._isShowNonInstallableSoftware;
            // Same rule as the installable expander, using the guidance preference value and the
            // guidance collection.
            set => SetProperty(ref this._isShowNonInstallableSoftware, value);
        }

        /// <summary>
        /// Gets or sets the entitlement header.
        /// </summary>
        public string EntitlementHeaderText
        {
            get { return this._entitlementHeaderText; }
            // Header text set once from resources in the constructor.
            set { SetProperty(ref this._entitlementHeaderText, value); }
        }

        /// <summary>
        /// Gets or sets the guidance header.
        /// </summary>
        public string GuidanceHeaderText
        {
            get { return this._guidanceHeaderText; }
            // Header text set once from resources in the constructor.
            set { SetProperty(ref this._guidanceHeaderText, value); }
        }

        /// <summary>
        /// Gets or sets the Software Entitlement Collection.
        /// </summary>
        public ObservableCollection<SoftwareEntitlement> Entitlements
        {
            get { return this._entitlements; }
            // Reloads replace this collection with a new instance rather than editing it, so
            // bindings are re-pointed through change notification and earlier references keep the
            // old items.
            set { SetProperty(ref this._entitlements, value); }
        }

        /// <summary>
        /// Gets or sets the NonInstallable Entitlement Collection.
        /// </summary>
        public ObservableCollection<SoftwareEntitlement> GuidanceEntitlements
        {
            get { return this._nonInstallableEntitlements; }
            // Backed by the field for non-installable items; it holds entitlements whose status is
            // one of the four guidance statuses.
            set { SetProperty(ref this._nonInstallableEntitlements, value); }
        }

        /// <summary>
        /// Gets or sets the install all button normal content text.
        /// </summary>
        public string InstallAllButtonNormalContentText
        {
            get { return this._installAllButtonNormalContentText; }
            // Set once from resources in the constructor.
            set { SetProperty(ref this._installAllButtonNormalContentText, value); }
        }

        /// <summary>
        /// Gets or sets the install x applications.
        /// </summary>
        public string InstallXApplications
        {
            get { return this._installXApplications; }
            // Reformatted with the installable item count in UpdateInstallXApplicationText.
            set { SetProperty(ref this._installXApplications, value); }
        }

        /// <summary>
        /// Gets or sets the xycompleted.
        /// </summary>
        public string XYCompleted
        {
            get => this._xYCompleted;
            // Written directly here or through SetXYCompletedInUiThread, which moves the write
            // onto the captured UI context when needed.
            set => SetProperty(ref this._xYCompleted, value);
        }

        /// <summary>
        /// Shows the guidance for an entitlement.
        /// </summary>
        /// <param name="id">The id.</param>
        public void ShowGuidance(Guid id)
        {
            this._log.Debug("D3EntitlementViewModel - ShowGuidance Enter.");
            // The guidance view model is resolved from the default DI container; if none is
            // registered, nothing is shown and no action is recorded.
            ID3GuidanceViewModel softwareGuidance = DiContainer.Default.GetService<ID3GuidanceViewModel>();
            if (softwareGuidance != null)
            {
                this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.ShowGuidance)} Showing Guidance for Entitlement: {id}.");
                // The id is assigned before the plugin is shown, so it is already in place when
                // the guidance view opens.
                softwareGuidance.EntitlementId = id;
                // The plugin is opened by a fixed id string.
                this._showPluginManager.ShowPluginById("{9CC656DB-041B-422B-8553-E075E01E3E27}");
                // The null-conditional call skips recording the action when no service is present.
                this._d3AgentCommunicationService?.SetActionWasTaken(id);
            }
            this._log.Debug("D3EntitlementViewModel - ShowGuidance Exit.");
        }

        /// <summary>
        /// Launches the redeem url for an entitlement.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="id">The id.</param>
        public async void ShowRedeem(string url, Guid id)
        {
            this._log.Debug("D3EntitlementViewModel - ShowRedeem Enter.");
            this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.ShowRedeem)} Launching Redeem URL for Entitlement: {id}.");
            // new Uri throws on a null, malformed or relative string, so in those cases nothing is
            // launched and no action is recorded. The action is recorded only after the launch
            // call completes.
            await Windows.System.Launcher.LaunchUriAsync(new Uri(url));
            this._d3AgentCommunicationService?.SetActionWasTaken(id);
            this._log.Debug("D3EntitlementViewModel - ShowRedeem Exit.");
        }

        /// <summary>
        /// UpdateEntitlement.
        /// </summary>
        /// <param name="id">Entitlement Id.</param>
        /// <param name="status">Status.</param>
        private void UpdateEntitlement(Guid id, EntitlementStatus status)
        {
            // Only the installable collection is searched, so ids of guidance items or unknown ids
            // change nothing.
            SoftwareEntitlement entitlement = this.Entitlements.FirstOrDefault(ent => ent.Id == id);

            if (entitlement is not null)
            {
                entitlement.Status = status;
                // Only InstallPausing adds button changes; any other status sets just the item's
                // Status.
                if (status == EntitlementStatus.InstallPausing)
                {
                    // The button passes through Indeterminate and ends Paused with the pausing
                    // text, marked not pausable until a later status event changes it.
                    entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
                    entitlement.InstallButtonPausedContentText = Resources.InstallButtonPausingText;
                    entitlement.PgButtonState = UXProgressButtonState.Paused;
                    entitlement.InstallButtonPausable = false;
                }
            }
        }

        /// <summary>
        /// Install will Succeed only when Entitlemen is in Downloaded/Paused/InstallPaused State.
        /// </summary>
        /// <param name="id">The id.</param>
        public void Install(Guid id)
        {
            // Removing the id from the cancel list first lets later DownloadStarted updates for it
            // apply again after an earlier cancel.
            this._canceledDownloadList.Remove(id);
            this._log.Debug("D3EntitlementViewModel - Install Enter.");
            this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.Install)} Got Install command for Entitlement: {id}.");
            // The agent call runs on a pool thread and the UI update is then applied on the UI
            // thread. This method returns before the install has started.
            Task.Factory.StartNew(async () =>
            {
                await this._d3AgentCommunicationService.StartInstall(id);
                // The update is skipped if this id is not in the installable list, or if a cancel
                // for this id has been recorded since the call began.
                this.UpdateUIAfterInstallRequest(id);
            });

            // Returns right after queuing the work, usually before StartInstall has completed.
            this._log.Debug("D3EntitlementViewModel - Install Exit.");
        }

        /// <summary>
        /// Reinstall will Succeed only when Entitlemen is in Downloaded/Paused/InstallPaused State.
        /// </summary>
        /// <param name="id">The id.</param>
        public void Reinstall(Guid id)
        {
            // Same rule as Install: clearing a recorded cancel lets the download-started display
            // apply again for this id.
            this._canceledDownloadList.Remove(id);
            this._log.Debug("D3EntitlementViewModel - Reinstall Enter.");
            this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.Reinstall)} Got Reinstall command for Entitlement: {id}.");
            // Same pattern as Install: the agent call runs on a pool thread, and
            // UpdateUIAfterInstallRequest then shows the downloading state through the UI context.
            Task.Factory.StartNew(async () =>
            {
                await this._d3AgentCommunicationService.Reinstall(id);
                this.UpdateUIAfterInstallRequest(id);
            });

            this._log.Debug("D3EntitlementViewModel - Reinstall Exit.");
        }

        /// <summary>
        /// Updates the UI on the UI thread after an install or reinstall request.
        /// </summary>
        /// <param name="param">The entitlement id.</param>
        private void UpdateUIAfterInstallRequest(object param)
        {
            // When a context has been captured and the caller is not on it, the method re-enters
            // itself through a synchronous Send with the same boxed id and returns, so the body
            // runs once on the UI thread. Before the view loads, the context is null and the body
            // runs on the calling thread.
            if (this._synchronizationContext != null && SynchronizationContext.Current != this._synchronizationContext)
            {
                this._synchronizationContext.Send(new SendOrPostCallback(this.UpdateUIAfterInstallRequest), param);
                return;
            }

            // The parameter must be a boxed Guid; any other type throws InvalidCastException at
            // this unboxing.
            Guid id = (Guid)param;
            SoftwareEntitlement entitlement = this.Entitlements.FirstOrDefault(ent => ent.Id == id);
            if (entitlement is not null)
            {
                // Skipped inside UpdateUIForDownloadStartedStatus when the id is on the cancel
                // list, so a cancel recorded during the agent call keeps its display.
                this.UpdateUIForDownloadStartedStatus(entitlement);
            }

            // For example, with 2 ids in the installed list and 5 installable items, the resource
            // is formatted with 2 and 5.
            this.SetXYCompletedInUiThread(string.Format(Resources.XYCompletedText, this._installedEntitlements.Count, this.Entitlements.Count));
            // Recomputes the Install All flag now that this item has left the Pending status.
            this.SendInstallButtonChangedInUiTread();
        }

        /// <summary>
        /// Pause will Succeed only when Entitlemen is in Downloading/InstallResuming/InstallPausing State.
        /// </summary>
        /// <param name="id">The id.</param>
        public void Pause(Guid id)
        {
            this._log.Debug("D3EntitlementViewModel - Pause Enter.");
            this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.Pause)} Got Pause command for Entitlement: {id}.");
            // The local pausing display is applied first, on the caller's thread, and then the
            // agent is asked to pause.
            this.UpdateEntitlement(id, EntitlementStatus.InstallPausing);
            this._d3AgentCommunicationService.PauseInstall(id);

            this._log.Debug("D3EntitlementViewModel - Pause Exit.");
        }

        /// <summary>
        /// Resume will Succeed only when Entitlemen is in Downloading/DownloadPaused/InstallPausing State.
        /// </summary>
        /// <param name="id">The id.</param>
        public void Resume(Guid id)
        {
            this._log.Debug("D3EntitlementViewModel - Resume Enter.");
            this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.Resume)} Got Resume command for Entitlement: {id}.");
            // Nothing changes locally here; the item's display changes only through later status
            // events from the agent.
            Task.Factory.StartNew(async () =>
            {
                await this._d3AgentCommunicationService.ResumeInstall(id);
            });
            this._log.Debug("D3EntitlementViewModel - Resume Exit.");
        }

        /// <summary>
        /// Cancel will Succeed only when Entitlemen is in InstallingPendingDownload/Downloading/DowloadPaused/InstallResuming/InstallPausing State.
        /// </summary>
        /// <param name="id">The id.</param>
        public async void Cancel(Guid id)
        {
            this._log.Debug("D3EntitlementViewModel - Cancel Enter.");
            // A repeat cancel for an id already on the list returns at once, so only one
            // CancelDownload is sent per id. The id leaves the list on the DownloadCanceled event
            // or on a new Install or Reinstall.
            if (this._canceledDownloadList.Contains(id))
            {
                return;
            }

            // Added before the await, so a second click during the call is ignored and any
            // DownloadStarted event that arrives meanwhile leaves the item alone.
            this._canceledDownloadList.Add(id);

            this._log.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.Cancel)} Got Cancel command for Entitlement: {id}. thread name: {Dispatcher.CurrentDispatcher.Thread == System.Threading.Thread.CurrentThread}");
            // The display moves to canceling and canceled only through the agent's
            // DownloadCancelling and DownloadCanceled events, not here.
            await this._d3AgentCommunicationService.CancelDownload(id);
            this._log.Debug("D3EntitlementViewModel - Cancel Exit.");
        }

        /// <summary>
        /// On Install All Button Clicked.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task OnInstallAllButtonClicked()
        {
            // If the agent is not available, nothing changes: no items are touched and the counts
            // stay as they were.
            if (await this._d3AgentCommunicationService.IsAgentAvailable())
            {
                // Only items whose status is Pending are part of the batch.
                IEnumerable<SoftwareEntitlement> toBeInstalledSoftware = this.Entitlements.Where(entitlement => entitlement.Status == EntitlementStatus.Pending);

                // Clearing starts a fresh batch count. Ids of items already in progress from an
                // earlier request drop out until their next status event adds them back, because
                // every progress handler adds a missing id.
                this._installingEntitlements.Clear();

                foreach (SoftwareEntitlement entitlement in toBeInstalledSoftware)
                {
                    // The Contains check keeps each id once; this list is the denominator for the
                    // all-finished check in SetDownloadAndInstallStatusInUiThread.
                    if (!this._installingEntitlements.Contains(entitlement.Id))
                    {
                        this._installingEntitlements.Add(entitlement.Id);
                    }

                    // Each item shows an indeterminate, non-pausable downloading button before the
                    // agent is asked, so the page reacts at once.
                    entitlement.Progress = 0;
                    entitlement.InstallButtonRunningContentText = Resources.Downloading;
                    entitlement.InstallButtonPausable = false;
                    entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
                    entitlement.Status = EntitlementStatus.InstallingPendingDownload;

                    // Install returns immediately, so the requests for all items start on pool
                    // threads with no ordering among them.
                    this.Install(entitlement.Id);
                }

                int totalInstallableSoftware = toBeInstalledSoftware.Count();

                // Resets the completed text to zero finished out of the computed total for this
                // batch.
                this.XYCompleted = string.Format(Resources.XYCompletedText, 0, totalInstallableSoftware);
                // Every batch item has just left Pending, so the recomputed flag turns the Install
                // All button off unless some other item is still Pending.
                this.SendInstallButtonChangedInUiTread();
            }
        }

        /// <summary>
        /// The CanInstallAllButtonExecute.
        /// </summary>
        /// <returns>Check if Install All Button can be Executed.</returns>
        private bool CanInstallAllButtonExecute()
        {
            // Returns the cached flag without recomputing it, so the value is only as fresh as the
            // last SendInstallButtonChangedInUiTread call.
            return this._installAllButtonCanExecute;
        }

        /// <summary>
        /// The OnViewLoaded.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task OnViewLoaded()
        {
            this._log?.Debug("D3EntitlementViewModel - OnViewLoaded Enter.");

            // Captured on each load; every marshalling check compares against it. If Loaded runs
            // on a thread with no context, the field stays null and later updates run on whatever
            // thread raises them.
            this._synchronizationContext = SynchronizationContext.Current;
            // The guard keeps repeated load and unload cycles from adding duplicate agent
            // handlers; these four stay attached after unload, and only the theme handler is
            // detached there.
            if (this._subscribedToEvents == false)
            {
                this._subscribedToEvents = true;
                this._d3AgentCommunicationService.IsAgentAvailabileChanged += this.OnIsAgentAvailabileChangeEvent;
                this._d3AgentCommunicationService.ServiceFinishedInitializingEvent += this.OnServiceFinishedInitializingEvent;
                this._d3AgentCommunicationService.RefreshingEntitlementsStatusChangeEvent += this.OnRefreshingEntitlementsStatusChangeEvent;
                this._d3AgentCommunicationService.DownloadAndInstallStatusChangeEvent += this.OnDownloadAndInstallStatusChangeEvent;
            }

            // The theme is read before subscribing, so the current value is shown even if no
            // change event ever fires.
            this.CurrentTheme = ResourceManager.CurrentlyInstalledColorUIThemeType.GetValueOrDefault();
            // Paired with the removal in OnViewUnLoaded, so each load and unload adds and removes
            // one theme handler.
            ResourceManager.ColorThemeChanged += this.OnColorThemeChanged;

            // Awaited, but InitializeUI itself can finish before the list load it starts has
            // completed.
            await this.InitializeUI();
            this._log?.Debug("D3EntitlementViewModel - OnViewLoaded Exit.");
        }

        /// <summary>
        /// The OnViewUnLoaded.
        /// </summary>
        private void OnViewUnLoaded()
        {
            // Only the theme handler is removed; agent event handlers and the captured context
            // stay in place for the next load.
            ResourceManager.ColorThemeChanged -= this.OnColorThemeChanged;
        }

        /// <summary>
        /// The Help Page View.
        /// </summary>
        private void ShowHelpView()
        {
            // The telemetry event is raised before navigation, with a fixed id and a
            // comma-separated event tag string.
            this._d3AgentCommunicationService.RaiseTelemetryEvent("A40B0916-1E0C-4840-9459-192B683CC4FB", "uiEvents,purchasedApps.helpButton,pageView");
            // The help plugin is opened by a fixed id string.
            this._showPluginManager.ShowPluginById("{49916F74-5D59-415C-AC6B-CEB3440200D8}");
        }

        /// <summary>
        /// SendInstallButtonChangedInUiTread.
        /// </summary>
        /// <param name="isAutodownloadInProgress">bool.</param>
        private void SendInstallButtonChangedInUiTread(bool isAutodownloadInProgress = false)
        {
            // While the agent reports an auto-download in progress, the button is disabled
            // whatever the list holds.
            if (isAutodownloadInProgress)
            {
                this._installAllButtonCanExecute = false;
                this._log?.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.SendInstallButtonChangedInUiTread)} isAutodownloadInProgress: {isAutodownloadInProgress}");
            }
            else
            {
                // Enabled only when the button is visible and at least one item is Pending. For
                // example, 3 items with one Pending and a visible button gives true; a single
                // installable item gives false, because GetEntitlementList collapses the button
                // for a count of 1.
                this._installAllButtonCanExecute = this.InstallAllButtonVisible is Visibility.Visible && this.Entitlements.Where(entitlementItem => entitlementItem.Status == EntitlementStatus.Pending).Any();
                this._log?.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.SendInstallButtonChangedInUiTread)} _installAllButtonCanExecute: {this._installAllButtonCanExecute}");
            }

            // The flag is computed on the caller's thread; only the CanExecuteChanged notification
            // is moved to the UI thread, where bound controls re-query it.
            if (this._synchronizationContext != null && SynchronizationContext.Current != this._synchronizationContext)
            {
                this._log?.Info($"D3EntitlementViewModel - SendInstallButtonChangedInUiTread Switching to UI Thread");
                // Send is synchronous, so this call blocks until NotifyInstallButtonChanged has
                // run on the UI thread.
                this._synchronizationContext.Send(new SendOrPostCallback(this.NotifyInstallButtonChanged), null);
            }
            else
            {
                this._log?.Info($"D3EntitlementViewModel - SendInstallButtonChangedInUiTread Already on UI Thread");
                this.InstallAllButton.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Method to notify the Install All Button Clicked receiver.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        private void NotifyInstallButtonChanged(object sender)
        {
            // The argument is unused; the method exists to match the SendOrPostCallback signature
            // for Send.
            this.InstallAllButton.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// On "IsAgentAvailabileChanged" Event Change.
        /// </summary>
        /// <param name="sender">The Event Sender.</param>
        /// <param name="isAgentInterfaceAvailable">Whether the Agent Interface is Available or not.</param>
        private async void OnIsAgentAvailabileChangeEvent(object sender, bool isAgentInterfaceAvailable)
        {
            this._log?.Debug("D3EntitlementViewModel - OnIsAgentAvailabileChangeEvent Enter.");
            // The availability flag from the event is ignored; InitializeUI asks the service again
            // and rebuilds the page state.
            await this.InitializeUI();
            this._log?.Debug("D3EntitlementViewModel - OnIsAgentAvailabileChangeEvent Exit.");
        }

        /// <summary>
        /// On "ServiceFinishedInitializingEvent" Event Change.
        /// </summary>
        /// <param name="sender">The Event Sender.</param>
        /// <param name="e">The Event Args.</param>
        private async void OnServiceFinishedInitializingEvent(object sender, bool e)
        {
            this._log?.Debug("D3EntitlementViewModel - OnServiceFinishedInitializingEvent Enter.");
            // The event argument is ignored; a finished initialization is handled by the same full
            // InitializeUI pass.
            await this.InitializeUI();
            this._log?.Debug("D3EntitlementViewModel - OnServiceFinishedInitializingEvent Exit.");
        }

        /// <summary>
        /// The InitializeUI.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task InitializeUI()
        {
            this._log?.Info("D3EntitlementViewModel - InitializeUI Enter.");

            // Each pass starts from the failure state. It stays that way when the agent is
            // unavailable, the service is not initialized, or the entitlement-check flag is false.
            this.FailureMsgVisible = Visibility.Visible;
            this.ProgressVisible = Visibility.Collapsed;
            this.NoAppMsgVisible = Visibility.Collapsed;
            this.AppListsVisible = Visibility.Collapsed;
            this.GuidanceListVisible = Visibility.Collapsed;
            this.EntitlementListVisible = Visibility.Collapsed;

            // The checks run in order. For example, if the agent is available, the service is
            // initialized and no refresh is running, but the EntitlementHelper check flag is
            // false, the page keeps showing the failure message.
            if (await this._d3AgentCommunicationService.IsAgentAvailable())
            {
                if (await this._d3AgentCommunicationService.GetIsServiceInitializedAsync())
                {
                    // While the agent is refreshing, the lists are cleared and the progress bar is
                    // shown instead of loading stale data.
                    if (await this._d3AgentCommunicationService.GetIsRefreshingEntitlementsAsync())
                    {
                        this.ClearEntitlementListAndShowProgressBar();
                    }
                    else if (EntitlementHelper.FetchEntitlementStatus().CirrusEntitlementChecked)
                    {
                        // Calls the synchronous wrapper; the list load inside it is an async void
                        // method, so this method can return before the lists are filled.
                        this.GetAndShowEntitlementListAsync();
                    }
                }
            }

            this._log?.Info("D3EntitlementViewModel - InitializeUI Exit.");
        }

        /// <summary>
        /// The ClearEntitlementListAndShowProgressBar.
        /// </summary>
        private void ClearEntitlementListAndShowProgressBar()
        {
            this._log?.Debug("D3EntitlementViewModel - ClearEntitlementListAndShowProgressBar Enter.");

            // Passes a boxed false, which selects the progress state in ShowOrHideEntitlementList;
            // Send waits until that call reaches its first await or returns.
            if (this._synchronizationContext != null && SynchronizationContext.Current != this._synchronizationContext)
            {
                this._log?.Info("D3EntitlementViewModel - ClearEntitlementListAndShowProgressBar Switching to UI Thread");
                // The boxed bool is unboxed inside ShowOrHideEntitlementList.
                this._synchronizationContext.Send(new SendOrPostCallback(this.ShowOrHideEntitlementList), false);
            }
            else
            {
                this._log?.Info("D3EntitlementViewModel - ClearEntitlementListAndShowProgressBar Already on UI Thread");
                this.ShowOrHideEntitlementList(false);
            }

            this._log?.Debug("D3EntitlementViewModel - ClearEntitlementListAndShowProgressBar Exit.");
        }

        /// <summary>
        /// The GetAndShowEntitlementListAsync.
        /// </summary>
        private void GetAndShowEntitlementListAsync()
        {
            this._log?.Debug("D3EntitlementViewModel - GetAndShowEntitlementListAsync Enter.");
            // Passes a boxed true, which selects the list-loading path in
            // ShowOrHideEntitlementList.
            if (this._synchronizationContext != null && SynchronizationContext.Current != this._synchronizationContext)
            {
                this._log?.Info("D3EntitlementViewModel - GetAndShowEntitlementListAsync Switching to UI Thread");
                // Send returns once ShowOrHideEntitlementList reaches its first await; the rest of
                // the load continues later on the UI context.
                this._synchronizationContext.Send(new SendOrPostCallback(this.ShowOrHideEntitlementList), true);
            }
            else
            {
                this._log?.Info("D3EntitlementViewModel - GetAndShowEntitlementListAsync Already on UI Thread");
                this.ShowOrHideEntitlementList(true);
            }

            this._log?.Debug("D3EntitlementViewModel - GetAndShowEntitlementListAsync Exit.");
        }

        /// <summary>
        /// The OnRefreshingEntitlementsStatusChangeEvent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="bRefreshInProgreess">if set to <c>true</c> [b refresh in progreess].</param>
        private async void OnRefreshingEntitlementsStatusChangeEvent(object sender, bool bRefreshInProgreess)
        {
            // Runs both when a refresh starts and when it ends; the flag is only logged, and
            // InitializeUI decides which state to show.
            this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.OnRefreshingEntitlementsStatusChangeEvent)} Refreshing Entitlement Database: {bRefreshInProgreess}");

            // Both batch lists are cleared, so counts from before the refresh do not mix with the
            // reloaded items.
            this._installingEntitlements.Clear();
            this._installedEntitlements.Clear();
            // Recomputes the Install All flag against the cleared lists before the page is
            // rebuilt.
            this.SendInstallButtonChangedInUiTread();

            await this.InitializeUI();

            this._log?.Debug("D3EntitlementViewModel - OnRefreshingEntitlementsStatusChangeEvent Exit.");
        }

        /// <summary>
        /// The ShowOrHideEntitlementList.
        /// </summary>
        /// <param name="showEntitlementListParam">The show entitlement list param.</param>
        public async void ShowOrHideEntitlementList(object showEntitlementListParam)
        {
            this._log.Debug("D3EntitlementViewModel - ShowOrHideEntitlementList Enter.");
            // A null argument only logs; a value that is not a boxed bool throws
            // InvalidCastException on unboxing.
            if (showEntitlementListParam != null)
            {
                bool showEntitlementList = (bool)showEntitlementListParam;
                this._log.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.ShowOrHideEntitlementList)} Show Entitlement List: {showEntitlementList}");

                if (showEntitlementList)
                {
                    // Progress and failure are hidden before the fetch; AppListsVisible and
                    // NoAppMsgVisible are set after it returns.
                    this.ProgressVisible = Visibility.Collapsed;
                    this.FailureMsgVisible = Visibility.Collapsed;

                    this._log.Debug("D3EntitlementViewModel - ShowOrHideEntitlementList Showing Entitlement List");
                    // Callers that used Send are released at this await; the rest continues on the
                    // context that was current here.
                    await this.GetEntitlementList();

                    // If GetEntitlementList returned early on a null list, the previous
                    // collections remain and this check reads them.
                    if (this.Entitlements.Any() || this.GuidanceEntitlements.Any())
                    {
                        this.AppListsVisible = Visibility.Visible;
                        this.NoAppMsgVisible = Visibility.Collapsed;

                        // Seeds the installed list with items the agent already reports as
                        // Installed, so the completed count includes earlier installs. For
                        // example, 2 installed out of 4 gives format arguments 2 and 4.
                        foreach (SoftwareEntitlement entitlement in this.Entitlements.Where(x => x.Status == EntitlementStatus.Installed))
                        {
                            if (!this._installedEntitlements.Contains(entitlement.Id))
                            {
                                this._installedEntitlements.Add(entitlement.Id);
                            }
                        }

                        this.SetXYCompletedInUiThread(string.Format(Resources.XYCompletedText, this._installedEntitlements.Count, this.Entitlements.Count));

                        // The completed text is shown only when installable items exist; a
                        // guidance-only list shows no counter.
                        this.XYCompletedVisibility = this.Entitlements.Any() ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        this.AppListsVisible = Visibility.Collapsed;
                        this.NoAppMsgVisible = Visibility.Visible;
                    }

                    this._log.Debug("D3EntitlementViewModel - ShowOrHideEntitlementList Starting to load Entitlement List");
                }
                else
                {
                    this._log.Debug("D3EntitlementViewModel - ShowOrHideEntitlementList Showing Progress Bar and clearing Entitlements");

                    // The refreshing state hides every other panel and replaces both collections
                    // with new empty ones.
                    this.ProgressVisible = Visibility.Visible;
                    this.FailureMsgVisible = Visibility.Collapsed;
                    this.NoAppMsgVisible = Visibility.Collapsed;
                    this.AppListsVisible = Visibility.Collapsed;
                    this.GuidanceListVisible = Visibility.Collapsed;
                    this.EntitlementListVisible = Visibility.Collapsed;

                    this.Entitlements = new ObservableCollection<SoftwareEntitlement>();
                    this.GuidanceEntitlements = new ObservableCollection<SoftwareEntitlement>();
                }
            }

            this._log.Debug("D3EntitlementViewModel - ShowOrHideEntitlementList Exit.");
        }

        /// <summary>
        /// The GetEntitlementList.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task GetEntitlementList()
        {
            this._log.Debug("D3EntitlementViewModel - GetEntitlementList Enter.");

            // One buffer is shared by both split helpers; the installable helper clears it after
            // copying, so the guidance pass starts empty.
            List<SoftwareEntitlement> softwareEntitlements = new List<SoftwareEntitlement>();

            List<EntitlementInfo> entitlements =
                await this._d3AgentCommunicationService.GetEntitlements();

            // A null result returns before anything changes. A non-null empty list goes on to the
            // helpers, which replace a collection only when at least one item matches, so earlier
            // items remain in that case.
            if (entitlements == null)
            {
                return;
            }

            this.GetInstallableEntitlements(softwareEntitlements, entitlements);

            // Decides the installable panel and the Install All visibility from the freshly
            // replaced collection.
            if (this.Entitlements.Any())
            {
                this.EntitlementListVisible = Visibility.Visible;
                // Reloaded now that items exist, so the default of showing a non-empty list
                // applies when no preference is stored.
                this.LoadExpanderUserSelection();
                // The Install All button is hidden for exactly one installable item; for example,
                // 1 item gives Collapsed and 2 items give Visible.
                this.InstallAllButtonVisible = this.Entitlements.Count == 1 ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                this.InstallAllButtonVisible = Visibility.Collapsed;
                this.EntitlementListVisible = Visibility.Collapsed;
            }

            // This Pending count is used only in the log line at the end.
            int totalInstallableSoftware = this.Entitlements.Where(entitlement => entitlement.Status == EntitlementStatus.Pending).Count();

            // Runs after InstallAllButtonVisible is set, because the CanExecute flag reads that
            // property; swapping the order would compute it from the old visibility.
            this.SendInstallButtonChangedInUiTread();
            this.UpdateInstallXApplicationText();
            // Uses the installed list as it stands; ShowOrHideEntitlementList seeds it with
            // already-installed ids after this method returns and formats the text again.
            this.SetXYCompletedInUiThread(string.Format(Resources.XYCompletedText, this._installedEntitlements.Count, this.Entitlements.Count));

            // The guidance split runs after the installable UI updates and uses the buffer the
            // installable helper has emptied.
            this.GetNonInstallableEntitlements(softwareEntitlements, entitlements);

            if (this.GuidanceEntitlements.Count > 0)
            {
                this.GuidanceListVisible = Visibility.Visible;
                // Reloaded again so the guidance expander default sees the filled guidance
                // collection.
                this.LoadExpanderUserSelection();
            }
            else
            {
                this.GuidanceListVisible = Visibility.Collapsed;
            }

            this._log.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.GetEntitlementList)} Got total {entitlements.Count} and installable {totalInstallableSoftware} Entitlements.");
            this._log.Debug("D3EntitlementViewModel - GetEntitlementList Exit.");
        }

        /// <summary>
        /// Builds items from every entitlement whose status is none of the four guidance statuses
        /// and replaces Entitlements with them when at least one matches.
        /// </summary>
        private void GetInstallableEntitlements(List<SoftwareEntitlement> softwareEntitlements, List<EntitlementInfo> entitlements)
        {
            // A null buffer or null source list leaves Entitlements unchanged.
            if (softwareEntitlements == null || entitlements == null)
            {
                return;
            }

            // Anything that is not a guidance status counts as installable, including items
            // already Installed or InstallFailed.
            IEnumerable<EntitlementInfo> installableSoftware = entitlements.Where(guidances => guidances.Status != EntitlementStatus.GuidanceInstalled && guidances.Status != EntitlementStatus.GuidanceRefresh && guidances.Status != EntitlementStatus.Guidance && guidances.Status != EntitlementStatus.GuidanceRedeemed);

            if (installableSoftware.Any())
            {
                foreach (EntitlementInfo appToBeInstalled in installableSoftware)
                {
                    this._log.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.GetEntitlementList)} - Got Entitlement: {appToBeInstalled}");
                    // Each item is built with the log, the entitlement data and a reference to
                    // this view model.
                    SoftwareEntitlement entitlement = new SoftwareEntitlement(this._log, appToBeInstalled, this);
                    softwareEntitlements.Add(entitlement);
                }

                // The ObservableCollection constructor copies the buffer, so clearing the buffer
                // next does not empty the shown collection.
                this.Entitlements = new ObservableCollection<SoftwareEntitlement>(softwareEntitlements);
                // Emptied so the guidance pass fills the buffer with guidance items only.
                softwareEntitlements.Clear();
            }
        }

        /// <summary>
        /// Builds items from the four guidance statuses and replaces GuidanceEntitlements with them
        /// when at least one matches.
        /// </summary>
        private void GetNonInstallableEntitlements(List<SoftwareEntitlement> softwareEntitlements, List<EntitlementInfo> entitlements)
        {
            if (softwareEntitlements == null || entitlements == null)
            {
                // A null buffer or null source list leaves GuidanceEntitlements unchanged.
                return;
            }

            IEnumerable<EntitlementInfo> redeemedGuidanceSoftware = entitlements.Where(redeemed => redeemed.Status == EntitlementStatus.GuidanceInstalled || redeemed.Status == EntitlementStatus.GuidanceRedeemed);
            IEnumerable<EntitlementInfo> guidanceSoftware = entitlements.Where(guidances => guidances.Status == EntitlementStatus.GuidanceRefresh || guidances.Status == EntitlementStatus.Guidance);
            // Redeemed and installed guidance items come first, then refresh and plain guidance
            // items, each group in source order. For example, a source of [Guidance A,
            // GuidanceInstalled B] gives B then A.
            IEnumerable<EntitlementInfo> nonInstallableSoftware = redeemedGuidanceSoftware.Concat(guidanceSoftware);

            if (nonInstallableSoftware.Any())
            {
                foreach (EntitlementInfo appToBeInstalled in nonInstallableSoftware)
                {
                    this._log.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.GetEntitlementList)} - Got guidance software: {appToBeInstalled}");
                    // Each guidance item is built the same way as an installable item, with the
                    // log, its data and this view model.
                    SoftwareEntitlement entitlement = new SoftwareEntitlement(this._log, appToBeInstalled, this);
                    softwareEntitlements.Add(entitlement);
                }

                // The buffer is not cleared here; it is local to the GetEntitlementList call that
                // owns it.
                this.GuidanceEntitlements = new ObservableCollection<SoftwareEntitlement>(softwareEntitlements);
            }
        }

        /// <summary>
        /// The method to set the Software Download Status.
        /// </summary>
        /// <param name="param">The Param.</param>
        private void SetDownloadAndInstallStatusInUiThread(object param)
        {
            // A null argument is ignored before anything is logged or changed.
            if (param is null)
            {
                return;
            }

            // The argument must be DownloadAndInstallStatusArgs; any other type throws
            // InvalidCastException here.
            DownloadAndInstallStatusArgs eventStatus = (DownloadAndInstallStatusArgs)param;
            this._log?.Debug("D3EntitlementViewModel - SetDownloadAndInstallStatusInUiThread Enter.");

            // With no installable items the method returns before the Install All refresh at the
            // end. A null collection does not match this test and continues.
            if (this.Entitlements?.Count == 0)
            {
                return;
            }

            // An event for an id that is not in the installable list finds no entitlement and
            // changes no item.
            SoftwareEntitlement entitlement = this.Entitlements?.FirstOrDefault(ent => ent.Id == eventStatus.Id);
            // Items with a guidance status are skipped, so status events cannot turn a guidance
            // item into a progress display.
            if (entitlement is not null && !(entitlement.Status == EntitlementStatus.GuidanceInstalled || entitlement.Status == EntitlementStatus.GuidanceRedeemed || entitlement.Status == EntitlementStatus.GuidanceRefresh || entitlement.Status == EntitlementStatus.Guidance))
            {
                if (entitlement.Id == eventStatus.Id)
                {
                    // Status values not listed here leave the item unchanged but still go through
                    // the count and progress steps below.
                    switch (eventStatus.Status)
                    {
                        case DownloadAndInstallStatus.DownloadPending:
                            this.UpdateUIForDownloadPendingStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.DownloadStarted:
                            this.UpdateUIForDownloadStartedStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.DownloadPausing:
                            this.UpdateUIForDownloadPausingStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.DownloadPaused:
                            this.UpdateUIForDownloadPausedStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.DownloadSuccessful:
                            this.UpdateUIForDownloadSuccessfulStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.InstallStarted:
                            this.UpdateUIForInstallStartedStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.InstallPaused:
                            this.UpdateUIForInstallPausedStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.Installed:
                            this.UpdateUIForInstalledStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.InstallFailed:
                            this.UpdateUIForFailureStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.DownloadCancelling:
                            this.UpdateUIForDownloadCancelingStatus(entitlement);
                            break;
                        case DownloadAndInstallStatus.DownloadCanceled:
                            // The cancel entry is dropped before the display resets, so the next
                            // install request for this id is no longer blocked by the
                            // DownloadStarted check.
                            this._canceledDownloadList.Remove(entitlement.Id);
                            this.UpdateUIForDownloadCanceledStatus(entitlement);
                            break;
                    }

                    // Equal counts mean every batch item has finished or failed, and both lists
                    // are reset. For example, installing {A,B} with installed {A} shows the
                    // counter; when B also finishes, 2 equals 2 and both lists clear. Two empty
                    // lists also count as equal.
                    if (this._installedEntitlements.Count == this._installingEntitlements.Count)
                    {
                        this.UpdateUIForFinishedAllEntitlementsInProcess();
                    }
                    else
                    {
                        this.XYCompletedVisibility = Visibility.Visible;
                        // The denominator is the total number of installable items, not the batch
                        // size.
                        this.SetXYCompletedInUiThread(string.Format(Resources.XYCompletedText, this._installedEntitlements.Count, this.Entitlements?.Count));
                    }

                    // A non-zero event value, after conversion to int, overrides the fixed
                    // progress the status handler just set; a converted value of 0 leaves that
                    // progress in place.
                    if ((int)eventStatus.ProgressPercentage != 0)
                    {
                        entitlement.Progress = (int)eventStatus.ProgressPercentage;
                    }

                    this._log?.Debug($"{nameof(D3EntitlementViewModel)} - {nameof(this.SetDownloadAndInstallStatusInUiThread)} EntitlementID: {entitlement.Id}, Status: {entitlement.Status}, Progress: {entitlement.Progress}.");
                }
            }

            // The event's auto-download flag decides the button state even when no item matched
            // the event.
            this.SendInstallButtonChangedInUiTread(eventStatus.IsAutoDownloadInProgress);

            this._log?.Debug("D3EntitlementViewModel - SetDownloadAndInstallStatusInUiThread Exit.");
        }

        /// <summary>
        /// The UpdateUIForFinishedAllEntitlementsInProcess.
        /// </summary>
        private void UpdateUIForFinishedAllEntitlementsInProcess()
        {
            // Clearing both lists makes the next batch count start from zero.
            this._installedEntitlements.Clear();
            this._installingEntitlements.Clear();
            this.SendInstallButtonChangedInUiTread();
            // Reformats the install text from the current installable item count.
            this.UpdateInstallXApplicationText();
        }

        /// <summary>
        /// UpdateInstallXApplicationText.
        /// </summary>
        private void UpdateInstallXApplicationText()
        {
            // The plural resource is used only above one item. For example, 3 items select the
            // plural text, while 0 or 1 select the singular text.
            this.InstallXApplications = string.Format(this.Entitlements.Count > 1 ? Resources.InstallXApplicationsText : Resources.InstallXApplicationText, this.Entitlements.Count);
        }

        /// <summary>
        /// PopupInAppNotification.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>Task.</returns>
        private async Task PopupInAppNotification(string text)
        {
            // The notification plugin is looked up on each call; if none is found, no popup is
            // shown.
            IInAppNotificationPlugin inAppFailureNotificationPlugin = await this._pluginManager.FindPluginByTypeAsync<IInAppNotificationPlugin>(Client.Framework.Common.PluginResolution.Default);

            if (inAppFailureNotificationPlugin is not null)
            {
                // The popup shows the given text and reports its closing through
                // NotificationClosedCallback.
                await inAppFailureNotificationPlugin.OpenAsync(
                    new InAppNotificationView() { MessageText = text },
                    this.NotificationClosedCallback,
                    7);
            }
        }

        /// <summary>
        /// NotificationClosedCallback.
        /// </summary>
        /// <param name="reason">Closed Reason.</param>
        private void NotificationClosedCallback(InAppNotificationCloseReason reason)
        {
            // Only logs the close reason; closing causes no other state change.
            this._log?.Info($"Notification closed due to: {reason}");
        }

        /// <summary>
        /// The UpdateUIForFailureStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForFailureStatus(SoftwareEntitlement entitlement)
        {
            // The button returns to the uninstalled state with install text and zero progress.
            entitlement.Progress = 0;
            entitlement.InstallButtonNormalContentText = Resources.InstallButtonUninstalledText;
            entitlement.InstallButtonPausable = false;
            entitlement.PgButtonState = UXProgressButtonState.Uninstalled;
            entitlement.Status = EntitlementStatus.InstallFailed;

            // A failure counts as finished for the batch: the id is added to the installed list so
            // the all-finished check can still be met, and the popup appears only for items in the
            // current batch.
            if (this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForFailureStatus)} EntitlementID: {entitlement.Id} Install Failed.");

                if (!this._installedEntitlements.Contains(entitlement.Id))
                {
                    this._installedEntitlements.Add(entitlement.Id);
                }

                // The returned task is not awaited, so this method goes on before the popup opens.
                this.PopupInAppNotification(string.Format(Resources.InstallFailureInAppNotificationText, entitlement.AppTitle));
            }

            // Recomputes the Install All flag after the failed item leaves the in-progress states.
            this.SendInstallButtonChangedInUiTread();
        }

        /// <summary>
        /// The UpdateUIForInstalledStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForInstalledStatus(SoftwareEntitlement entitlement)
        {
            // Progress is fixed at 100 here, but a non-zero event percentage applied afterwards
            // replaces it.
            entitlement.Progress = 100;
            entitlement.PgButtonState = UXProgressButtonState.Paused;
            entitlement.InstallButtonCompletedContentText = Resources.InstallButtonCompletedText;
            entitlement.InstallButtonPausable = false;
            // The button ends in Installed; the earlier Paused assignment is only a passing state.
            entitlement.PgButtonState = UXProgressButtonState.Installed;
            entitlement.Status = EntitlementStatus.Installed;

            // Only ids in the current batch are added to the installed list.
            if (this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForInstalledStatus)} EntitlementID: {entitlement.Id} Install Succeeded.");

                if (!this._installedEntitlements.Contains(entitlement.Id))
                {
                    this._installedEntitlements.Add(entitlement.Id);
                }
            }

            // Reformats the completed text with the installed ids and the total installable count.
            this.SetXYCompletedInUiThread(string.Format(Resources.XYCompletedText, this._installedEntitlements.Count, this.Entitlements.Count));
        }

        /// <summary>
        /// The UpdateUIForInstallPausedStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForInstallPausedStatus(SoftwareEntitlement entitlement)
        {
            // Progress is fixed at 80 for a paused install unless the event carries a non-zero
            // percentage.
            entitlement.Progress = 80;
            // The indeterminate step and the text change happen only when the paused text is not
            // already shown.
            if (entitlement.InstallButtonPausedContentText != Resources.InstallButtonPausedText)
            {
                entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
                entitlement.InstallButtonPausedContentText = Resources.InstallButtonPausedText;
            }

            entitlement.PgButtonState = UXProgressButtonState.Paused;
            entitlement.InstallButtonPausable = true;
            // The paused item is pausable again, so the user can act on it while it waits.
            entitlement.Status = EntitlementStatus.InstallPaused;

            // Every progress handler adds a missing id, so installs started elsewhere, such as
            // auto-downloads, join the batch count.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForInstallPausedStatus)} EntitlementID: {entitlement.Id} InstallPaused, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }
        }

        /// <summary>
        /// The UpdateUIForInstallStartedStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForInstallStartedStatus(SoftwareEntitlement entitlement)
        {
            // Progress is fixed at 90 while installing, with a non-pausable indeterminate button.
            entitlement.Progress = 90;
            entitlement.InstallButtonRunningContentText = Resources.InstallButtonInstallingText;
            entitlement.InstallButtonPausable = false;
            entitlement.Status = EntitlementStatus.Installing;
            entitlement.PgButtonState = UXProgressButtonState.Indeterminate;

            // Adds the id when the install began outside an Install All batch, so it takes part in
            // the all-finished check.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForInstallStartedStatus)} EntitlementID: {entitlement.Id} InstallStarted, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }
        }

        /// <summary>
        /// The UpdateUIForDownloadSuccessfulStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForDownloadSuccessfulStatus(SoftwareEntitlement entitlement)
        {
            // A finished download keeps the installing text and Downloaded status at 80 progress,
            // ending with an indeterminate button.
            entitlement.Progress = 80;
            entitlement.PgButtonState = UXProgressButtonState.Paused;
            entitlement.InstallButtonRunningContentText = Resources.InstallButtonInstallingText;
            entitlement.InstallButtonPausable = false;
            entitlement.Status = EntitlementStatus.Downloaded;
            entitlement.PgButtonState = UXProgressButtonState.Indeterminate;

            // Adds the id to the batch if it is missing, like the other progress handlers.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadSuccessfulStatus)} EntitlementID: {entitlement.Id} DownloadSuccessful, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }
        }

        /// <summary>
        /// The UpdateUIForDownloadPausedStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForDownloadPausedStatus(SoftwareEntitlement entitlement)
        {
            // Progress is left unchanged for a paused download; only the text, button state and
            // status change.
            if (entitlement.InstallButtonPausedContentText != Resources.InstallButtonPausedText)
            {
                entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
                entitlement.InstallButtonPausedContentText = Resources.InstallButtonPausedText;
            }

            entitlement.PgButtonState = UXProgressButtonState.Paused;
            entitlement.InstallButtonPausable = true;
            entitlement.Status = EntitlementStatus.DownloadPaused;

            // Adds the id to the batch if it is missing, so a paused download still counts as
            // unfinished.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadPausedStatus)} EntitlementID: {entitlement.Id} DownloadPaused, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }
        }

        /// <summary>
        /// The method to update UI for Download pausing Status.
        /// </summary>
        /// <param name="entitlement">The entitlement.</param>
        private void UpdateUIForDownloadPausingStatus(SoftwareEntitlement entitlement)
        {
            // A pausing download sets the same InstallPausing status and pausing text that a local
            // Pause applies.
            if (entitlement.InstallButtonPausedContentText != Resources.InstallButtonPausingText)
            {
                entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
                entitlement.InstallButtonPausedContentText = Resources.InstallButtonPausingText;
            }

            entitlement.PgButtonState = UXProgressButtonState.Paused;
            entitlement.InstallButtonPausable = false;
            entitlement.Status = EntitlementStatus.InstallPausing;

            // Adds the id to the batch if it is missing, like the other progress handlers.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadPausingStatus)} EntitlementID: {entitlement.Id} DownloadPausing, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }
        }

        /// <summary>
        /// The UpdateUIForDownloadStartedStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForDownloadStartedStatus(SoftwareEntitlement entitlement)
        {
            // Ids on the cancel list are ignored entirely, neither reset nor added to the batch,
            // so a late started event cannot overwrite the canceling display.
            if (this._canceledDownloadList.Contains(entitlement.Id))
            {
                return;
            }

            // Progress restarts at 0 with a pausable indeterminate downloading button.
            entitlement.Progress = 0;
            entitlement.InstallButtonRunningContentText = Resources.Downloading;
            entitlement.InstallButtonPausable = true;
            entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
            entitlement.Status = EntitlementStatus.Downloading;

            // Adds the id to the batch if it is missing, like the other progress handlers.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadStartedStatus)} EntitlementID: {entitlement.Id} DownloadStarted, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }
        }

        /// <summary>
        /// The UpdateUIForDownloadPendingStatus.
        /// </summary>
        /// <param name="entitlement">The entitlement.</param>
        private void UpdateUIForDownloadPendingStatus(SoftwareEntitlement entitlement)
        {
            // The button ends Indeterminate and not pausable, matching the display Install All
            // applies before it sends its requests.
            entitlement.PgButtonState = UXProgressButtonState.Paused;
            entitlement.InstallButtonRunningContentText = Resources.Downloading;
            entitlement.InstallButtonPausable = false;
            entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
            entitlement.Status = EntitlementStatus.InstallingPendingDownload;

            // Adds the id to the batch if it is missing, like the other progress handlers.
            if (!this._installingEntitlements.Contains(entitlement.Id))
            {
                this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadPendingStatus)} EntitlementID: {entitlement.Id} DownloadPending, Adding to Installing List.");
                this._installingEntitlements.Add(entitlement.Id);
            }

            // Recomputes the Install All flag now that this item is no longer Pending.
            this.SendInstallButtonChangedInUiTread();
        }

        /// <summary>
        /// The UpdateUIForDownloadCanceledStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        private void UpdateUIForDownloadCanceledStatus(SoftwareEntitlement entitlement)
        {
            this._log?.Info($"D3EntitlementViewModel - UpdateUIForDownloadCanceledStatus Enter.");
            // A canceled item goes back to Pending with install text, so it counts again for the
            // Install All button.
            if (entitlement != null)
            {
                entitlement.PgButtonState = UXProgressButtonState.Paused;
                entitlement.InstallButtonRunningContentText = Resources.Downloading;
                entitlement.PgButtonState = UXProgressButtonState.Uninstalled;
                entitlement.InstallButtonPausable = true;
                entitlement.InstallButtonNormalContentText = Resources.Install;
                entitlement.PgButtonState = UXProgressButtonState.Uninstalled;
                entitlement.Status = EntitlementStatus.Pending;
            }

            this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadCanceledStatus)} text: {entitlement.InstallButtonNormalContentText}");

            // Removing the id lowers the batch denominator. For example, installing {A,B} with
            // installed {B}, when A is canceled, gives {B} against {B}; the counts match in the
            // check after the switch and both lists reset.
            if (this._installingEntitlements.Contains(entitlement.Id))
            {
                this._installingEntitlements.RemoveAll(x => x == entitlement.Id);
            }

            // Recomputes the flag so the Install All button can turn back on for the returned
            // Pending item.
            this.SendInstallButtonChangedInUiTread();
        }

        /// <summary>
        /// The UpdateUIForDownloadCancelingStatus.
        /// </summary>
        /// <param name="entitlement">The Entitlement.</param>
        public void UpdateUIForDownloadCancelingStatus(SoftwareEntitlement entitlement)
        {
            this._log?.Info($"D3EntitlementViewModel - UpdateUIForDownloadCancelingStatus Enter.");
            // The canceling display leaves the id on the cancel list until the DownloadCanceled
            // event removes it.
            if (entitlement != null)
            {
                entitlement.PgButtonState = UXProgressButtonState.Paused;
                entitlement.InstallButtonRunningContentText = Resources.InstallButtonCancelingText;
                entitlement.InstallButtonPausable = true;
                entitlement.PgButtonState = UXProgressButtonState.Indeterminate;
                // While in DownloadCanceling, DownloadStarted events for this id are still ignored
                // because of the cancel-list check.
                entitlement.Status = EntitlementStatus.DownloadCanceling;
            }

            this._log?.Info($"{nameof(D3EntitlementViewModel)} - {nameof(this.UpdateUIForDownloadCancelingStatus)} text: {entitlement.InstallButtonRunningContentText}");
        }

        /// <summary>
        /// The OnDownloadAndInstallStatusChangeEvent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnDownloadAndInstallStatusChangeEvent(object sender, DownloadAndInstallStatusArgs e)
        {
            this._log?.Debug("D3EntitlementViewModel - OnDownloadAndInstallStatusChangeEvent Enter.");
            // Send blocks the raising thread until the UI has applied the event, so events raised
            // from one thread are applied in the order they were raised.
            if (this._synchronizationContext != null && SynchronizationContext.Current != this._synchronizationContext)
            {
                this._log?.Info($"D3EntitlementViewModel - OnDownloadAndInstallStatusChangeEvent Switching to UI Thread");
                this._synchronizationContext.Send(new SendOrPostCallback(this.SetDownloadAndInstallStatusInUiThread), e);
            }
            else
            {
                this._log?.Info("D3EntitlementViewModel - OnDownloadAndInstallStatusChangeEvent Already on UI Thread");
                // Runs directly when already on the captured context or when no context has been
                // captured yet.
                this.SetDownloadAndInstallStatusInUiThread(e);
            }

            this._log?.Debug("D3EntitlementViewModel - OnDownloadAndInstallStatusChangeEvent Exit.");
        }

        /// <summary>
        /// The SetXYCompletedMethod.
        /// </summary>
        /// <param name="status">The status.</param>
        private void SetXYCompletedMethod(object status)
        {
            // A null status is ignored and leaves the current text in place.
            if (status is null)
            {
                return;
            }

            // The argument must be a string; any other type throws InvalidCastException here.
            string newStatus = (string)status;
            this.XYCompleted = newStatus;
        }

        /// <summary>
        /// SetXYCompletedInUiThread.
        /// </summary>
        /// <param name="newStatus">The newStatus.</param>
        private void SetXYCompletedInUiThread(string newStatus)
        {
            // Moves the write onto the captured UI context when the caller is on another thread;
            // Send waits for it to finish.
            if (this._synchronizationContext != null && SynchronizationContext.Current != this._synchronizationContext)
            {
                this._log?.Info($"D3EntitlementViewModel - SetXYCompletedInUiThread Switching to UI Thread");
                this._synchronizationContext.Send(new SendOrPostCallback(this.SetXYCompletedMethod), newStatus);
            }
            else
            {
                this._log?.Info("D3EntitlementViewModel - SetXYCompletedInUiThread Already on UI Thread");
                this.XYCompleted = newStatus;
            }
        }

        /// <summary>
        /// Set Expanders Expanded or Not.
        /// </summary>
        private void LoadExpanderUserSelection()
        {
            this._log.Trace("LoadExpanderUserSelection Setting Preferences expanders expanded or not ");
            try
            {
                // Both values are read with a default of 2 to detect a missing preference: a
                // stored 0 or 1 is a user choice, and a missing value reads as 2.
                int regExystEntitlement = RegistryWrapper.CurrentUser.GetRegKeyInt("SOFTWARE\\Torritix\\Torritix Digital Delivery", "UI_InstallableSoftwareListCollapsed", 2);
                int regExystGuidance = RegistryWrapper.CurrentUser.GetRegKeyInt("SOFTWARE\\Torritix\\Torritix Digital Delivery", "UI_ShowNonInstallableSoftwareCollapsed", 2);

                // Any stored value below 2 is read again with default 0; 0 means collapsed and any
                // other value means visible. A stored value of 2 or more falls back to the
                // list-based default.
                if (regExystEntitlement < 2)
                {
                    this.IsShowInstallableSoftware = RegistryWrapper.CurrentUser.GetRegKeyInt("SOFTWARE\\Torritix\\Torritix Digital Delivery", "UI_InstallableSoftwareListCollapsed", 0) == 0 ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    // Without a stored preference the expander is shown only when the list has
                    // items.
                    this.IsShowInstallableSoftware = this.Entitlements.Any() ? Visibility.Visible : Visibility.Collapsed;
                }

                if (regExystGuidance < 2)
                {
                    // Same rule for the guidance expander: 0 collapses it and any other stored
                    // value below 2 shows it.
                    this.IsShowNonInstallableSoftware = RegistryWrapper.CurrentUser.GetRegKeyInt("SOFTWARE\\Torritix\\Torritix Digital Delivery", "UI_ShowNonInstallableSoftwareCollapsed", 0) == 0 ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    // Without a stored preference, the guidance expander is shown only when the
                    // guidance collection has items.
                    this.IsShowNonInstallableSoftware = this.GuidanceEntitlements.Any() ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                string error = "Exception occurred in LoadExpanderUserSelection " + ex.Message;
                // A registry error is only logged, and the visibility values keep whatever they
                // held before.
                this._log?.Error(ex, error);
            }
        }

        /// <summary>
        /// OnGuidanceExpanderCollapsed.
        /// </summary>
        private void OnGuidanceExpanderCollapsed()
        {
            // Collapsing the guidance expander stores 0, which LoadExpanderUserSelection maps to
            // Collapsed.
            this.updateRegKey("UI_ShowNonInstallableSoftwareCollapsed", 0);
        }

        /// <summary>
        /// OnGuidanceExpanderExpanded.
        /// </summary>
        private void OnGuidanceExpanderExpanded()
        {
            // Expanding stores 1, which LoadExpanderUserSelection maps to Visible on the next
            // load.
            this.updateRegKey("UI_ShowNonInstallableSoftwareCollapsed", 1);
        }

        /// <summary>
        /// OnSoftwareExpanderCollapsed.
        /// </summary>
        private void OnEntitlementExpanderCollapsed()
        {
            // Collapsing the installable expander stores 0 under its own value name.
            this.updateRegKey("UI_InstallableSoftwareListCollapsed", 0);
        }

        /// <summary>
        /// OnSoftwareExpanderExpanded.
        /// </summary>
        private void OnEntitlementExpanderExpanded()
        {
            // Expanding the installable expander stores 1 under its own value name.
            this.updateRegKey("UI_InstallableSoftwareListCollapsed", 1);
        }

        /// <summary>
        /// Update registery with expanders preferences.
        /// </summary>
        /// <param name="key">Regsitery key.</param>
        /// <param name="value">value to set.</param>
        private void updateRegKey(string key, int value)
        {
            try
            {
                // Writes under the current user's registry hive; on failure the error is logged
                // and the preference is not saved.
                RegistryWrapper.CurrentUser.SetRegKeyInt("SOFTWARE\\Torritix\\Torritix Digital Delivery", key, value);
            }
            catch (Exception ex)
            {
                this._log?.Error(ex, $"Exception occurred in OnGuidanceExpanderCollapsed " + ex.Message);
            }
        }
    }
}
