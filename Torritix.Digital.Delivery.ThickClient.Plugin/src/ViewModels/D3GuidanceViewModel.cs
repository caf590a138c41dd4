using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.ThickClient.Plugin.DataMod;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using Torritix.Digital.Delivery.ThickClient.Plugin.Views;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Windows.System;
using Launcher = Windows.System.Launcher;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.ViewModels
{
    /// <summary>
    /// View model for the guidance screen. It represents the software guidance (or steps to redeem) for an entitlement.
    /// </summary>
    public partial class D3GuidanceViewModel : ObservableRecipient, ID3GuidanceViewModel
    {
        private readonly ILog _log;
        private readonly ID3AgentCommunicationService _d3AgentCommunicationService;
        private readonly IPluginManager _pluginManager;
        private readonly IInAppNotificationPlugin _inAppNotificationPlugin;

        private Guid _entitlementId;

        private string _linkUrl = string.Empty;
        private string _licenseKey;
        private string _appTitle = string.Empty;
        private string _appIconPath = string.Empty;
        private string _openButtonText = string.Empty;
        private string _openButtonNarratorText = string.Empty;
        private string _groupListTitle = string.Empty;

        private Visibility _progressBarVisible;
        private Visibility _guidanceVisible;
        private SynchronizationContext _synchronizationContext;

        private ObservableCollection<GuidanceGroup> _guidanceGroups = new();


        /// <summary>
        /// Initializes a new instance of the <see cref="D3GuidanceViewModel"/> class.
        /// </summary>
        /// <param name="log">The logging interface.</param>
        /// <param name="showPluginManager">The IShowPluginManager instance.</param>
        /// <param name="pluginManager">The IPluginManager instance.</param>
        /// <param name="d3AgentCommunicationService">The ID3AgentCommunicationService instance.</param>
        public D3GuidanceViewModel(ILog log, IShowPluginManager showPluginManager, IPluginManager pluginManager, ID3AgentCommunicationService d3AgentCommunicationService)
        {
            _log = log;
            _log?.Debug("D3GuidanceViewModel - Constructor enter.");
            _d3AgentCommunicationService = d3AgentCommunicationService;
            _pluginManager = pluginManager;
            LoadedCommand = new AsyncRelayCommand(OnViewLoaded);
            OpenButtonClick = new AsyncRelayCommand(OnOpenButtonClick);
            // Resolved once at construction; PopupInAppNotification calls this without a null
            // check, so a missing plugin would throw there and be caught by the open-button
            // handler.
            _inAppNotificationPlugin = _pluginManager.FindPluginByType<IInAppNotificationPlugin>();
            _log?.Debug("D3GuidanceViewModel - Constructor exit.");
            OpenButtonText = Resources.OpenButtonContent;
        }

        private void LogNotificationClosed(InAppNotificationCloseReason reason)
        {
            _log?.Info($"Notification closed due to: {reason}");
        }

        private async Task PopupInAppNotification(string text)
        {
            await _inAppNotificationPlugin.OpenAsync(new InAppNotificationView()
            {
                MessageText = text,
            }, LogNotificationClosed, duration: 7);
        }

        /// <summary>
        /// Handles the action when the open button is clicked.
        /// Launch the link associated with the redeem action.
        /// </summary>
        private async Task OnOpenButtonClick()
        {
            try
            {
                // Links with the "file:" prefix name a local program; every other link goes to the
                // Windows launcher as a URI.
                if (_linkUrl.StartsWith("file:"))
                {
                    // Drops exactly the five characters of "file:", so "file:C:\Apps\a.exe" gives
                    // "C:\Apps\a.exe"; any slashes after the colon are kept as part of the path.
                    string cmd = _linkUrl.Substring(5);

                    // A missing path produces a user notification instead of a start failure.
                    if (!Path.Exists(cmd))
                    {
                        _log?.Debug($"OpenButtonClick:: Path does not exist: {cmd}, showing user notification and returning");
                        await PopupInAppNotification(string.Format(Resources.OpenSoftwareGuidanceErrorText, AppTitle));
                        return;
                    }

                    // The file name and folder are split so the program starts with its own folder
                    // as the working directory.
                    string exe = Path.GetFileName(cmd);
                    string folder = Path.GetDirectoryName(cmd);

                    // Disposing the Process object only releases the handle; the started program
                    // keeps running.
                    using (Process proc = new())
                    {
                        proc.StartInfo = new ProcessStartInfo
                        {
                            FileName = exe,
                            UseShellExecute = true,
                            WorkingDirectory = folder,
                            Arguments = String.Empty
                        };

                        proc.Start();
                    }
                }
                else
                {

                    // new Uri throws on a link that is not an absolute URI; that exception is
                    // logged by the catch below and no notification is shown.
                    if (!(await Launcher.LaunchUriAsync(new Uri(_linkUrl))))
                    {
                        _log?.Debug("OpenButtonClick:: Uri not launched successfully, showing user notification and returning");
                        await PopupInAppNotification($"{AppTitle} cannot be opened on this device");
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure from either branch, including the notification itself, ends here,
                // so the command never faults.
                _log?.Error(e.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the command for the view loaded event.
        /// </summary>
        public ICommand LoadedCommand { get; set; }

        /// <summary>
        /// Gets or sets the command for the open button click.
        /// </summary>
        public ICommand OpenButtonClick { get; set; }


        /// <summary>
        /// Gets or sets the entitlement id of the guidance on screen.
        /// </summary>
        public Guid EntitlementId
        {
            get
            {
                return _entitlementId;
            }
            set
            {
                _entitlementId = value;
                _log?.Info($"{nameof(D3GuidanceViewModel)} - {nameof(EntitlementId)} Set Entitlement id {_entitlementId}.");
            }
        }

        /// <summary>
        /// Gets or sets the title of the app.
        /// </summary>
        /// <value>
        /// The title of the app.
        /// </value>
        public string AppTitle 
        {
            get => _appTitle;
            set => SetProperty(ref _appTitle, value);
        }

        /// <summary>
        /// Gets or sets the license key associated with the entitlement.
        /// </summary>
        public string LicenseKey
        {
            get => _licenseKey;
            set => SetProperty(ref _licenseKey, value);
        }

        /// <summary>
        /// Gets or sets the app icon path.
        /// </summary>
        /// <value>
        /// The app icon path.
        /// </value>
        public string AppIconPath 
        {
            get => _appIconPath;
            set => SetProperty(ref _appIconPath, value);
        }

        /// <summary>
        /// Gets or sets the content of the open button.
        /// </summary>
        public string OpenButtonText
        {
            get => _openButtonText;
            set => SetProperty(ref _openButtonText, value);
        }

        /// <summary>
        /// Gets or sets the content of the open button for the narrator.
        /// </summary>
        public string OpenButtonNarratorText
        {
            get => _openButtonNarratorText;
            set => SetProperty(ref _openButtonNarratorText, value);
        }

        /// <summary>
        /// Gets or sets the progress bar visibility.
        /// </summary>
        public Visibility ProgressBarVisible 
        {
            get => _progressBarVisible;
            set => SetProperty(ref _progressBarVisible, value);
        }

        /// <summary>
        /// Gets or sets the guidance visibility.
        /// </summary>
        public Visibility GuidanceVisible
        {
            get => _guidanceVisible;
            set => SetProperty(ref _guidanceVisible, value);
        }

        /// <summary>
        /// Gets or sets the title of the guidance group list.
        /// </summary>
        /// <value>
        /// The title of the guidance group list.
        /// </value>
        public string GroupListTitle
        {
            get => _groupListTitle;
            set => SetProperty(ref _groupListTitle, value);
        }

        /// <summary>
        /// Gets or sets the list of guidance groups.
        /// </summary>
        /// <value>
        /// The list of guidance groups.
        /// </value>
        public ObservableCollection<GuidanceGroup> GuidanceGroups 
        {
            get => _guidanceGroups;
            set => SetProperty(ref _guidanceGroups, value);
        }

        private async Task OnViewLoaded()
        {
            _log?.Debug("D3GuidanceViewModel - OnViewLoaded enter.");
            // Captured on load so that agent availability events raised on other threads can be
            // marshalled back to the UI thread.
            _synchronizationContext = SynchronizationContext.Current;
            // The handler is added on every load and never removed, so reloading the view adds one
            // more subscription each time.
            _d3AgentCommunicationService.IsAgentAvailabileChanged += D3AgentCommunicationService_IsAgentAvailabileChanged;
            // Covers an agent that is already up, since no changed event would arrive for it; the
            // call runs on the captured context.
            if (await _d3AgentCommunicationService.IsAgentAvailable())
            {
                D3AgentCommunicationService_IsAgentAvailabileChanged(null, true);
            }
            _log?.Debug("D3GuidanceViewModel - OnViewLoaded exit.");
        }

        private void D3AgentCommunicationService_IsAgentAvailabileChanged(object sender, bool isAgentInterfaceAvailable)
        {
            _log?.Debug("D3GuidanceViewModel - D3AgentCommunicationService_IsAgentAvailabileChanged enter.");
            // With no captured context, or already on it, the work runs inline on the raising
            // thread.
            if (_synchronizationContext != null && SynchronizationContext.Current != _synchronizationContext)
            {
                _log?.Info($"D3GuidanceViewModel - D3AgentCommunicationService_IsAgentAvailabileChanged Switching to UI Thread");
                // Send blocks the raising thread until the UI thread has finished hiding the bar
                // and starting the load.
                _synchronizationContext.Send(new SendOrPostCallback((param) =>
                    {
                        HideProgressBarAndLoadGuidance(param);
                    }), isAgentInterfaceAvailable);
            }
            else
            {
                _log?.Info($"D3GuidanceViewModel - D3AgentCommunicationService_IsAgentAvailabileChanged Already on UI Thread");
                HideProgressBarAndLoadGuidance(isAgentInterfaceAvailable);
            }
            _log?.Debug("D3GuidanceViewModel - D3AgentCommunicationService_IsAgentAvailabileChanged exit.");
        }

        /// <summary>
        /// Hides the progress bar and loads the guidance when the agent is available; otherwise shows the progress bar and clears the guidance.
        /// </summary>
        public void HideProgressBarAndLoadGuidance(object param)
        {
            _log?.Debug("D3GuidanceViewModel - HideProgressBarAndLoadGuidance enter.");
            if (param != null)
            {
                // The boxed value comes from the availability event, so only a bool is expected
                // here.
                bool isAgentInterfaceAvailable = (bool)param;
                _log?.Info($"{nameof(D3GuidanceViewModel)} - {nameof(HideProgressBarAndLoadGuidance)} D3 Agent is available: {isAgentInterfaceAvailable}");
                if (isAgentInterfaceAvailable)
                {
                    _log?.Debug("D3GuidanceViewModel - HideProgressBarAndLoadGuidance Hiding Progress Bar");
                    ProgressBarVisible = Visibility.Hidden;
                    _log?.Debug($"{nameof(D3GuidanceViewModel)} - {nameof(HideProgressBarAndLoadGuidance)} Starting to load Guidance Entitlement: {EntitlementId}");
                    // Not awaited: the method returns before guidance arrives, and an exception
                    // inside InitializeData is not observed by this caller.
                    InitializeData();

                }
                else
                {
                    _log?.Debug("D3GuidanceViewModel - HideProgressBarAndLoadGuidance Showing Progress Bar and clearing Guidance");
                    ProgressBarVisible = Visibility.Visible;
                    // Replacing the collection rather than clearing it raises a property change,
                    // so the list binding picks up the new empty list.
                    GuidanceGroups = new ObservableCollection<GuidanceGroup>();
                }
            }
            _log?.Debug("D3GuidanceViewModel - HideProgressBarAndLoadGuidance exit.");
        }

        private async Task InitializeData()
        {
            _log?.Debug("D3GuidanceViewModel - InitializeData enter.");
            _log?.Info($"{nameof(D3GuidanceViewModel)} - {nameof(InitializeData)} Getting Guidance for {EntitlementId}.");
            var guidance = await _d3AgentCommunicationService.GetGuidance(_entitlementId);
            // A null guidance leaves the previous screen state and visibility unchanged.
            if (guidance != null)
            {
                GuidanceVisible = Visibility.Visible;
                AppTitle = guidance.AppTitle;
                // Uses OpenButtonText as it stands before the lines below change it, so the
                // narrator text carries the earlier button caption.
                OpenButtonNarratorText = AppTitle + " " + OpenButtonText;
                AppIconPath = guidance.AppIcon;
                GroupListTitle = guidance.StepsListTitle;
                _linkUrl = guidance.LinkUrl;
                // A null LinkUrl in the guidance would throw here.
                if (!_linkUrl.StartsWith("file:"))
                {
                    OpenButtonText = Resources.ActionButtonRedeemText;
                }
                else
                {
                    OpenButtonText = Resources.OpenButtonContent;
                }
                LicenseKey = guidance.LicenseKey;

                ObservableCollection<GuidanceGroup> groupList = new ObservableCollection<GuidanceGroup>();
                // The first group gets no divider and every later one does, so dividers only sit
                // between groups.
                bool showDivider = false;
                foreach (var stepGroup in guidance.StepGroups)
                {
                    var group = new GuidanceGroup(stepGroup.Description, stepGroup.Steps, showDivider);
                    groupList.Add(@group);
                    showDivider = true;
                }
                // The finished list is assigned in one step so the view sees a single change
                // instead of one per group.
                GuidanceGroups = groupList;
            }
            _log?.Debug(guidance?.ToString() ?? "");
            _log?.Debug(GuidanceGroups?.ToString() ?? "");
            _log?.Info($"{nameof(D3GuidanceViewModel)} - {nameof(InitializeData)} Got guidance for {EntitlementId}.");
            _log?.Debug("D3GuidanceViewModel - InitializeData exit.");
        }
    }
}
