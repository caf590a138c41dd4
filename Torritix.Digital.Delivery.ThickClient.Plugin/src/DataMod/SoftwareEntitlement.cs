/*
 * Backs one entitlement row in the UI. The constructor copies the fields of an EntitlementInfo,
 * then picks the progress-button state, button texts, pausability and a fallback Progress from the
 * starting Status. Three relay commands route action, copy and cancel clicks to handlers that log
 * and call the ID3EntitlementViewModel with this row's Id for guidance, redeem, install, pause,
 * resume, reinstall or cancel. _initialStatus is true from construction until Status is next
 * assigned; while it holds, the download and install click handlers request Reinstall instead of
 * their usual call. Several handlers write _pgButtonState directly, so bound views are not told of
 * those changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows.Input;
using System.Windows.Media;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.Digital.Delivery.Core;
using Torritix.Digital.Delivery.Core.D3MessageData;
using Torritix.Digital.Delivery.Resource;
using Torritix.Digital.Delivery.ThickClient.Plugin.Core;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.DataMod
{
    public class SoftwareEntitlement : ObservableRecipient
    {
        /// <summary>
        /// Both stay null when the parameterless constructor is used; every use goes through ?., so
        /// calls then do nothing.
        /// </summary>
        private readonly ILog _log;
        private readonly ID3EntitlementViewModel _iD3EntitlementViewModel;
        /// <summary>
        /// Read by the three Handle methods to choose Reinstall for a row whose Status has not
        /// changed since it was built.
        /// </summary>
        private bool _initialStatus;

        /// <summary>
        /// Leaves the log, the view model and the three commands null and Status at its default, so
        /// buttons bound to this instance have no command.
        /// </summary>
        public SoftwareEntitlement()
        {
        }

        /// <summary>
        /// Status is copied from notificationInfo, which clears _initialStatus in the Status
        /// setter, so the flag is set true again right after that assignment, and it stays true
        /// until Status is next assigned.
        /// </summary>
        public SoftwareEntitlement(ILog log, EntitlementInfo notificationInfo, ID3EntitlementViewModel iD3EntitlementViewModel)
        {
            _log = log;
            _iD3EntitlementViewModel = iD3EntitlementViewModel;
            _initialStatus = true;

            Id = notificationInfo.Id;
            AppTitle = notificationInfo.AppTitle;
            AppIconPath = notificationInfo.AppIconPath;
            Status = notificationInfo.Status;
            _initialStatus = true;
            Progress = notificationInfo.Progress;
            PgButtonState = UXProgressButtonState.Normal;
            LinkUrl = notificationInfo.LinkUrl;
            LicenseKey = notificationInfo.LicenseKey;
            InstallButtonRunningContentText = Resources.Downloading;
            InstallButtonPausedContentText = Resources.InstallButtonPausedText;
            InstallButtonCompletedContentText = Resources.InstallButtonCompletedText;
            LicenseIconToolTip = Resources.LicenseIconToolTip;
            GetStartedContent = Resources.GetStartedContentText;
            RedeemContent = Resources.ActionButtonRedeemText;
            CopyContent = Resources.CopyContentText;
            ProductKeyContent = Resources.ProductKeyContentText;
            CopyContentNarratorText = $"{CopyContent} {ProductKeyContent} {LicenseKey}";
            CancelButtonText = Resources.CancelButtonText;
            CancelButtonNarratorText = CancelButtonText + " " + Resources.Downloading;

            var pgButtonBackground = PgButtonBackground;

            // Statuses without a case here, such as WakeUpSuccess or DownloadSuccess, only log an
            // error and keep the texts and the Normal state set above. ActionButtonText is set
            // only for the guidance and redemption statuses.
            switch (Status)
            {
                case EntitlementStatus.GuidanceAvailableForNewStore:
                case EntitlementStatus.GuidanceAvailableForUpdatedApp:
                    ActionButtonText = Resources.ActionButtonGetGuidanceText;
                    break;
                case EntitlementStatus.RedemptionAvailableNew:
                case EntitlementStatus.RedemptionAvailableUpdate:
                    ActionButtonText = Resources.ActionButtonRedeemText;
                    break;
                case EntitlementStatus.NotInstalled:
                    PgButtonState = UXProgressButtonState.Normal;
                    InstallButtonNormalContentText = Resources.InstallButtonUninstalledText;
                    InstallButtonPausable = true;
                    break;
                // The state passes through Normal and ends at Process, which OnActionButtonClick
                // later checks before calling Install.
                case EntitlementStatus.Downloading:
                case EntitlementStatus.AwaitingInstall:
                    {
                        PgButtonState = UXProgressButtonState.Normal;
                        InstallButtonRunningContentText = Resources.Downloading;
                        InstallButtonNormalContentText = Resources.Downloading;
                        PgButtonState = UXProgressButtonState.Process;
                        InstallButtonPausable = true;
                        break;
                    }
                case EntitlementStatus.Paused:
                    InstallButtonPausable = true;
                    PgButtonState = UXProgressButtonState.Pause;
                    InstallButtonPausedContentText = Resources.InstallButtonPausedText;
                    InstallButtonNormalContentText = Resources.InstallButtonPausedText;
                    // A Progress of 0 is shown as 80 here, 90 for Installing and 5 for Pausing and
                    // Paussed; any nonzero value from notificationInfo is kept.
                    if (Progress == 0)
                    {
                        Progress = 80;
                    }

                    break;
                case EntitlementStatus.Installing:
                    {
                        PgButtonState = UXProgressButtonState.Normal;
                        InstallButtonRunningContentText = Resources.InstallButtonInstallingText;
                        InstallButtonNormalContentText = Resources.InstallButtonInstallingText;
                        PgButtonState = UXProgressButtonState.Process;
                        if (Progress == 0)
                        {
                            Progress = 90;
                        }

                        InstallButtonPausable = false;
                        break;
                    }
                case EntitlementStatus.Installed:
                    PgButtonState = UXProgressButtonState.Normal;
                    InstallButtonNormalContentText = Resources.InstallButtonUninstalledText;
                    InstallButtonPausable = false;
                    break;
                case EntitlementStatus.InstallCompleted:
                    PgButtonState = UXProgressButtonState.Success;
                    InstallButtonNormalContentText = Resources.InstallButtonCompletedText;
                    InstallButtonPausable = false;
                    break;
                // Ends in Pause with the pausing text and InstallButtonPausable false; the normal
                // button text is not set for this status and keeps its empty default.
                case EntitlementStatus.Pausing:
                    PgButtonState = UXProgressButtonState.Process;
                    InstallButtonPausable = false;
                    InstallButtonPausedContentText = Resources.InstallButtonPausingText;
                    PgButtonState = UXProgressButtonState.Pause;
                    if (Progress == 0)
                    {
                        Progress = 5;
                    }

                    break;
                case EntitlementStatus.Paussed:
                    InstallButtonPausable = true;
                    InstallButtonPausedContentText = Resources.InstallButtonPausedText;
                    InstallButtonNormalContentText = Resources.InstallButtonPausedText;
                    PgButtonState = UXProgressButtonState.Pause;
                    if (Progress == 0)
                    {
                        Progress = 5;
                    }

                    break;
                case EntitlementStatus.Reinstall:
                    PgButtonState = UXProgressButtonState.Normal;
                    InstallButtonNormalContentText = Resources.InstallButtonUninstalledText;
                    InstallButtonPausable = false;
                    break;
                default:
                    // The logged button text is still its empty default here, since no case
                    // assigned it.
                    log?.Error($"{nameof(SoftwareEntitlement)} - Constructor: Got unexpected Status: {Status}, Button Text: {InstallButtonNormalContentText}");
                    break;
            }

            log?.Debug($"{nameof(SoftwareEntitlement)} - Constructor:Status: {Status}, Button State: {PgButtonState}, Normal Button Text: {InstallButtonNormalContentText}");

            CancelButtonText = Resources.CancelButtonText;
            // Replaces the narrator text set earlier with one prefixed by AppTitle; for example,
            // AppTitle "Foo" gives "Foo " followed by the cancel and downloading texts.
            CancelButtonNarratorText = $"{AppTitle} {CancelButtonText} {Resources.Downloading}";

            // The commands are created after Status and the button state are settled, and their
            // handlers read those values when the click happens.
            ActionButtonClick = new RelayCommand(OnActionButtonClick);
            CopyButtonClick = new RelayCommand(OnCopyButtonClick);
            CancelButtonClick = new RelayCommand(OnCancelButtonClick);
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged, unlike the SetProperty-backed ones
        /// below, so changing them after construction does not update bindings.
        /// </summary>
        public Guid Id { get; set; }

        public string AppTitle { get; set; }

        public string AppIconPath { get; set; }

        public string LinkUrl { get; set; } = string.Empty;

        public string LicenseKey { get; set; } = string.Empty;

        private EntitlementStatus _status;

        public EntitlementStatus Status
        {
            get => _status;
            set
            {
                // The flag is cleared on every assignment, even when the value is unchanged and
                // SetProperty raises no notification, so re-assigning the same status still ends
                // the initial phase.
                _initialStatus = false;
                SetProperty(ref _status, value);
            }
        }

        // Buttons
        public ICommand ActionButtonClick { get; set; }

        public ICommand CopyButtonClick { get; set; }

        public ICommand CancelButtonClick { get; set; }

        private string _actionButtonText = string.Empty;

        public string ActionButtonText
        {
            get => _actionButtonText;
            set => SetProperty(ref _actionButtonText, value);
        }

        private string _actionButtonNarratorText = string.Empty;

        public string ActionButtonNarratorText
        {
            // Computed from Status on each read as AppTitle, a space and a status-specific text;
            // for example, AppTitle "Foo" with Status Paused gives "Foo " plus the paused text.
            // The value stored through the setter is returned only for statuses with no case, such
            // as Downloading and AwaitingInstall, and for NotInstalled once that value is
            // non-empty.
            get
            {
                var narratorText = _actionButtonNarratorText;

                switch (Status)
                {
                    case EntitlementStatus.GuidanceAvailableForNewStore:
                    case EntitlementStatus.GuidanceAvailableForUpdatedApp:
                        {
                            narratorText = AppTitle + " " + Resources.ActionButtonGetGuidanceText;
                            break;
                        }
                    case EntitlementStatus.RedemptionAvailableNew:
                    case EntitlementStatus.RedemptionAvailableUpdate:
                        {
                            narratorText = AppTitle + " " + Resources.ActionButtonRedeemText;
                            break;
                        }
                    case EntitlementStatus.Reinstall:
                        {
                            narratorText = AppTitle + " " + InstallButtonNormalContentText;
                            break;
                        }
                    case EntitlementStatus.Pausing:
                    {
                            narratorText = AppTitle + " " + Resources.InstallButtonPausedText;
                            break;
                    }
                    // Paussed reads the running text here, while Paused and Pausing read the
                    // paused resource text.
                    case EntitlementStatus.Paussed:
                    {
                        narratorText = AppTitle + " " + InstallButtonRunningContentText;
                        break;
                    }
                    case EntitlementStatus.Paused:
                    {        
                        narratorText = AppTitle + " " + Resources.InstallButtonPausedText;
                        break;
                    }
                    case EntitlementStatus.Installed:
                    case EntitlementStatus.Installing:
                        {
                            narratorText = AppTitle + " " + InstallButtonRunningContentText;
                            break;
                        }
                    case EntitlementStatus.NotInstalled:
                        // Once a click has stored a narrator text, NotInstalled returns that
                        // stored text instead of building one from the normal button text.
                        if (_actionButtonNarratorText == string.Empty)
                        {
                            narratorText = AppTitle + " " + InstallButtonNormalContentText;
                        }

                        break;
                    case EntitlementStatus.InstallCompleted:
                        {
                            narratorText = AppTitle + " " + InstallButtonCompletedContentText;
                            break;
                        }
                    case EntitlementStatus.WakeUpSuccess:
                        {
                            narratorText = AppTitle + " " + InstallButtonRunningContentText;
                            break;
                        }
                    case EntitlementStatus.DownloadSuccess:
                        {
                            narratorText = AppTitle + " " + InstallButtonNormalContentText;
                            break;
                        }
                    default:
                        break;
                }

                return narratorText;
            }
            set => SetProperty(ref _actionButtonNarratorText, value);
        }

        /// <summary>
        /// Starts true and is overwritten by the constructor for most statuses; the click handlers
        /// test it for null before reading its value.
        /// </summary>
        private bool? _installButtonPausable = true;
        public bool? InstallButtonPausable
        {
            get => _installButtonPausable;
            set => SetProperty(ref _installButtonPausable, value);
        }

        private string _installButtonNormalContentText = string.Empty;

        public string InstallButtonNormalContentText
        {
            get => _installButtonNormalContentText;
            set => SetProperty(ref _installButtonNormalContentText, value);
        }

        private string _installButtonRunningContentText = string.Empty;

        public string InstallButtonRunningContentText
        {
            get => _installButtonRunningContentText;
            set => SetProperty(ref _installButtonRunningContentText, value);
        }

        private string _installButtonPausedContentText = string.Empty;

        public string InstallButtonPausedContentText
        {
            get => _installButtonPausedContentText;
            set => SetProperty(ref _installButtonPausedContentText, value);
        }

        private string _installButtonCompletedContentText = string.Empty;

        /// <summary>
        /// Specifies the text to be displayed on the Install Button when a download
        /// has been completed successfully.
        /// </summary>
        public string InstallButtonCompletedContentText
        {
            get => _installButtonCompletedContentText;
            set => SetProperty(ref _installButtonCompletedContentText, value);
        }

        private int _progress;

        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        private string _getStartedContent = string.Empty;

        public string GetStartedContent
        {
            get => _getStartedContent;
            set => SetProperty(ref _getStartedContent, value);
        }

        private string _redeemContent = string.Empty;

        public string RedeemContent
        {
            get => _redeemContent;
            set => SetProperty(ref _redeemContent, value);
        }

        private string _copyContent = string.Empty;

        public string CopyContent
        {
            get => _copyContent;
            set => SetProperty(ref _copyContent, value);
        }

        private string _copyContentNarratorText = string.Empty;

        /// <summary>
        /// Narrator accessibility text to be used for copy button
        /// </summary>
        public string CopyContentNarratorText
        {
            // Composed on each read from CopyContent and ProductKeyContent, without LicenseKey;
            // for example, "Copy" and "Product key" read as "Copy Product key". The setter still
            // stores and notifies, but the stored value is not what this getter returns.
            get => $"{_copyContent} {_productKeyContent}";
            set => SetProperty(ref _copyContentNarratorText, value);
        }

        private string _productKeyContent = string.Empty;

        public string ProductKeyContent
        {
            get => _productKeyContent;
            set => SetProperty(ref _productKeyContent, value);
        }

        private UXProgressButtonState _pgButtonState;

        /// <summary>
        /// Several click handlers assign _pgButtonState directly, bypassing this setter, so those
        /// changes raise no PropertyChanged.
        /// </summary>
        public UXProgressButtonState PgButtonState
        {
            get => _pgButtonState;
            set => SetProperty(ref _pgButtonState, value);
        }

        public string LicenseIconToolTip { get; set; } = string.Empty;

        private readonly SolidColorBrush _normalBrushColor = new (Colors.White);

        private SolidColorBrush _pgButtonBackground = new ((Color)ColorConverter.ConvertFromString("#0672CB"));

        /// <summary>
        /// This object declares the theme color to be used for pg button
        /// </summary>
        public SolidColorBrush PgButtonBackground
        {
            get => _pgButtonBackground;
            set => SetProperty(ref _pgButtonBackground, value);
        }

        private string _cancelButtonText = string.Empty;

        public string CancelButtonText
        {
            get => _cancelButtonText;
            set => SetProperty(ref _cancelButtonText, value);
        }

        private string _cancelButtonNarratorText = string.Empty;

        public string CancelButtonNarratorText
        {
            get => _cancelButtonNarratorText;
            set => SetProperty(ref _cancelButtonNarratorText, value);
        }

        /// <summary>
        /// Copies LicenseKey to the clipboard. Any exception from the clipboard call is swallowed,
        /// so the command never throws and only the Enter and Exit logs remain.
        /// </summary>
        private void OnCopyButtonClick()
        {
            _log?.Debug($"{nameof(SoftwareEntitlement)} - OnCopyButtonClick Enter.");

            try
            {
                _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnCopyButtonClick)} Got copy button click for Entitlement: {Id}, State: {Status}");
                System.Windows.Clipboard.SetText(LicenseKey);
            }
            catch
            {
            }

            _log?.Debug($"{nameof(SoftwareEntitlement)} - OnCopyButtonClick Exit.");
        }

        /// <summary>
        /// Dispatches on the current Status; statuses without a case here, such as WakeUpSuccess
        /// and DownloadSuccess, only produce the Enter and Exit logs.
        /// </summary>
        private void OnActionButtonClick()
        {
            _log?.Debug($"{nameof(SoftwareEntitlement)} - OnActionButtonClick Enter.");

            _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} Got action button click for Entitlement: {Id}, State: {Status}, ProgressButtonState: {_pgButtonState}.");
            switch (Status)
            {
                case EntitlementStatus.GuidanceAvailableForNewStore:
                case EntitlementStatus.GuidanceAvailableForUpdatedApp:
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked ShowGuidance for EntitlementID:{Id}.");
                    _iD3EntitlementViewModel?.ShowGuidance(Id);
                    break;
                case EntitlementStatus.RedemptionAvailableNew:
                case EntitlementStatus.RedemptionAvailableUpdate:
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked ShowRedeem for EntitlementID:{Id}.");
                    // Puts the key into the redeem link; for example, a LinkUrl ending in
                    // "key={$SerialKey}" with LicenseKey "AB12" becomes "key=AB12". A link without
                    // the placeholder passes through unchanged.
                    var url = LinkUrl.Replace("{$SerialKey}", LicenseKey);
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} Launching browser for EntitlementID:{Id}. Calling ShowRedeem.");
                    _iD3EntitlementViewModel?.ShowRedeem(url, Id);
                    break;
                // Goes through the pause path, then stores a narrator text with the paused text,
                // which the getter returns because AwaitingInstall has no case there.
                case EntitlementStatus.AwaitingInstall:
                {
                    HandleDownloadStartedActionButtonClick();
                    ActionButtonNarratorText = AppTitle + " " + InstallButtonPausedContentText;
                    break;
                }
                case EntitlementStatus.Pausing:
                {
                    // Writes the backing field directly, so no notification reaches bindings; the
                    // field ends as Pause, and Resume is requested for this Id.
                    _pgButtonState = UXProgressButtonState.Process;
                    InstallButtonPausable = false;
                    _pgButtonState = UXProgressButtonState.Pause;
                    _iD3EntitlementViewModel?.Resume(Id);
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Pause while Pausing for EntitlementID:{Id}. No Op.");
                    break;
                }
                case EntitlementStatus.Paussed:
                {
                    HandleDownloadPausedActionButtonClick();
                    ActionButtonNarratorText = AppTitle + " " + InstallButtonRunningContentText;
                    break;
                }
                // Resume is called even while _initialStatus is true, unlike the paths that go
                // through the Handle methods.
                case EntitlementStatus.Paused:
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked button with Initial Status: {Status} for EntitlementID:{Id}. Calling Resume.");
                    _iD3EntitlementViewModel?.Resume(Id);
                    break;
                case EntitlementStatus.Installed:
                case EntitlementStatus.Installing:
                {
                    HandleDownloadSuccessOrInstallStartedActionButtonClick();
                    break;
                }
                case EntitlementStatus.NotInstalled:
                case EntitlementStatus.Downloading:
                {
                    // Install is requested only when the state field is Process. The constructor
                    // leaves it Normal for NotInstalled and Process for Downloading, so a freshly
                    // built NotInstalled row only updates its narrator text.
                    if (_pgButtonState == UXProgressButtonState.Process)
                    {
                        _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Install for EntitlementID:{Id}. Calling Install.");
                        _iD3EntitlementViewModel?.Install(Id);
                    }

                    ActionButtonNarratorText = AppTitle + " " + InstallButtonRunningContentText;
                    break;
                }
                case EntitlementStatus.InstallCompleted:
                {
                    // The constructor leaves the field at Success for this status, so Reinstall is
                    // called only after something has set it to Process.
                    if (_pgButtonState == UXProgressButtonState.Process)
                    {
                        _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Reinstall for EntitlementID:{Id}. Calling Reinstall.");
                        _iD3EntitlementViewModel?.Reinstall(Id);
                    }

                    break;
                }
                case EntitlementStatus.Reinstall:
                    // Unlike InstallCompleted, this status requests Reinstall without checking the
                    // button state.
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Install for EntitlementID:{Id} in State:{Status}. Calling Reinstall.");
                    _iD3EntitlementViewModel?.Reinstall(Id);
                    break;
            }

            _log?.Debug($"{nameof(SoftwareEntitlement)} - OnActionButtonClick Exit.");
        }

        /// <summary>
        /// For an unchanged starting status it requests Reinstall; otherwise it only sets the state
        /// field to Process, with no notification and no service call.
        /// </summary>
        private void HandleDownloadSuccessOrInstallStartedActionButtonClick()
        {
            if (_initialStatus)
            {
                _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked button with Initial Status: {Status} for EntitlementID:{Id}. Calling Reinstall.");
                _iD3EntitlementViewModel?.Reinstall(Id);
                return;
            }

            _pgButtonState = UXProgressButtonState.Process;
        }

        /// <summary>
        /// InstallButtonPausable is set to true first, so the null and value checks below always
        /// pass and any non-initial click requests Resume; the state field ends at Pause.
        /// </summary>
        private void HandleDownloadPausedActionButtonClick()
        {
            _pgButtonState = UXProgressButtonState.Process;
            InstallButtonPausable = true;
            _pgButtonState = UXProgressButtonState.Pause;
            if (_initialStatus)
            {
                _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked button with Initial Status: {Status} for EntitlementID:{Id}. Calling Reinstall.");
                _iD3EntitlementViewModel?.Reinstall(Id);
                return;
            }

            if (InstallButtonPausable != null)
            {
                if (InstallButtonPausable.Value)
                {
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Resume for EntitlementID:{Id}. Calling Resume");
                    _iD3EntitlementViewModel?.Resume(Id);
                }
            }
        }

        /// <summary>
        /// Pauses only once: InstallButtonPausable is cleared before Pause is requested, so further
        /// clicks do nothing until something sets it true again. A null or false value skips the
        /// call.
        /// </summary>
        private void HandleDownloadStartedActionButtonClick()
        {
            if (_initialStatus)
            {
                _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked button with Initial Status: {Status} for EntitlementID:{Id}. Calling Reinstall.");
                _iD3EntitlementViewModel?.Reinstall(Id);
                return;
            }

            if (InstallButtonPausable != null)
            {
                if (InstallButtonPausable.Value)
                {
                    InstallButtonPausable = false;
                    _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Pause for EntitlementID:{Id}. Calling Pause.");
                    _iD3EntitlementViewModel?.Pause(Id);
                }
            }
        }

        /// <summary>
        /// Requests Cancel for this Id whatever the Status, then stores a narrator text built from
        /// the normal button text.
        /// </summary>
        private void OnCancelButtonClick()
        {
            _log?.Debug($"{nameof(SoftwareEntitlement)} - {nameof(OnActionButtonClick)} User clicked Cancel while Downloading for EntitlementID:{Id}. No Op.");
            _iD3EntitlementViewModel?.Cancel(Id);
            ActionButtonNarratorText = AppTitle + " " + InstallButtonNormalContentText;
        }
    }
}
