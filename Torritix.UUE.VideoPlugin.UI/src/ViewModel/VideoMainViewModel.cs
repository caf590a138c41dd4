/*
 * Drives the video main page. On construction it registers progress and HDR-banner callbacks with
 * the color profile service, then probes color profile and Dolby Vision support on a background
 * task to decide which sections are shown. The service reports loading state and banner content
 * through those callbacks. Closing the banner writes DisplayStickyBanner=false to the
 * configuration, so later banner updates are ignored.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.UUE.VideoPlugin.Core.Interfaces;
using Torritix.UUE.VideoPlugin.Core.Models;
using Torritix.UUE.VideoPlugin.UI.Configurations;
using Torritix.UUE.VideoPlugin.UI.Interfaces;
using Torritix.UUE.VideoPlugin.UI.Languages;
using CommunityToolkit.Mvvm.Messaging;

namespace Torritix.UUE.VideoPlugin.UI.ViewModel;

/// <summary>
/// View model for main user control
/// </summary>
public class VideoMainViewModel : ObservableObject, IVideoMainViewModel
{
    private readonly IShowPluginManager _showPluginManager;
    private readonly IVideoConfiguration _configuration;
    private string _videoPluginTitle = Resources.VIDEO_PLUGIN_TITLE;
    private UXTextBlock _progressingTextBlock;
    /// <summary>
    /// Static, so the flag is shared by all instances: while one view model has progress marked as
    /// running, another cannot switch its own progress on.
    /// </summary>
    private static bool IsloadingIconExecuting = false;
    private bool _showDolbyMode;
    private bool _showAdvanceMode;
    private bool _isColorProfileSupported;
    private bool isHDRAlertDisplayed;
    private string hdrAlertMessage;
    private string hdrAlertHyperLink;
    private bool _showProgress;
    private string _loadingMessage;
    private ICommand _progressingTextBlockLoadedCommand;

    public string VideoPluginTitle
    {
        get => _videoPluginTitle;
        set => SetProperty(ref _videoPluginTitle, value);
    }

    public bool ShowDolbyMode
    {
        get => _showDolbyMode;
        set => SetProperty(ref _showDolbyMode, value);
    }

    public bool ShowAdvanceMode
    {
        get => _showAdvanceMode;
        set => SetProperty(ref _showAdvanceMode, value);
    }

    public bool IsColorProfileSupported
    {
        get => _isColorProfileSupported;
        set => SetProperty(ref _isColorProfileSupported, value);
    }

    public bool IsHDRAlertDisplayed
    {
        get => isHDRAlertDisplayed;
        set => SetProperty(ref isHDRAlertDisplayed, value);
    }

    public string HDRAlertMessage
    {
        get => hdrAlertMessage;
        set => SetProperty(ref hdrAlertMessage, value);
    }

    public string HDRAlertHyperLink
    {
        get => hdrAlertHyperLink;
        set => SetProperty(ref hdrAlertHyperLink, value);
    }

    public bool ShowProgress
    {
        get => _showProgress;
        set => SetProperty(ref _showProgress, value);
    }

    public string LoadingMessage
    {
        get => _loadingMessage;
        set => SetProperty(ref _loadingMessage, value);
    }

    public ICommand ProgressingTextBlockLoadedCommand
    {
        get => _progressingTextBlockLoadedCommand;
        set => SetProperty(ref _progressingTextBlockLoadedCommand, value);
    }

    public ICommand HDRAlertCloseCommand { get; }
    public ICommand NavigateToWindowsSettingsCommand { get; }

    public VideoMainViewModel(IColorProfileService colorProfileService, IDolbyVisionService dolbyVisionService,
        IVideoConfiguration configuration)
    {
        // Only the configuration is null-checked; the two services are used directly below.
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        ProgressingTextBlockLoadedCommand = new RelayCommand<object>(OnProgressRingTextBlockLoadedCommand);
        HDRAlertCloseCommand = new RelayCommand(HdrAlertClose);
        NavigateToWindowsSettingsCommand = new RelayCommand(NavigateToWindowsSettings);
        // Hands this instance's handlers to the color profile service, which calls them to report
        // progress and HDR banner state.
        colorProfileService.ProgressBarCallBack = ProgressBarHandler;
        colorProfileService.UpdateHdrAlertCallBack = DisplayHdrAlert;
        // Not awaited, so the support properties start as false and update when the probes finish;
        // ShowAdvanceMode needs both color profile support and the service's advanced-mode flag.
        Task.Run(async () =>
        {
            bool isColorProfile = await colorProfileService.IsColorProfileSupported();
            IsColorProfileSupported = isColorProfile;
            ShowAdvanceMode = IsColorProfileSupported && colorProfileService.IsAdvanceMode;
            bool isDolbyVision = await dolbyVisionService.IsRunningAsync();
            ShowDolbyMode = isDolbyVision;
        });
    }

    /// <summary>
    /// Ignored once the banner has been dismissed; otherwise it copies the visibility, the message
    /// and the link text from the service's banner.
    /// </summary>
    private void DisplayHdrAlert(ColorPluginHDRStickyBanner banner)
    {
        if (_configuration.DisplayStickyBanner)
        {
            IsHDRAlertDisplayed = banner.ShowHDRAlert;
            HDRAlertMessage = banner.HDRAlertMessage;
            HDRAlertHyperLink = banner.HDRAlertHyperlinkText;
        }
    }

    /// <summary>
    /// Only changes of state act: true while idle shows the ring and sets the loading text, false
    /// while running hides it, and a repeated true or false changes nothing. LoadingMessage is left
    /// as it is when hiding.
    /// </summary>
    private void ProgressBarHandler(bool showProgress)
    {
        if (showProgress && !IsloadingIconExecuting)
        {
            ShowProgress = true;
            IsloadingIconExecuting = true;
            LoadingMessage = Resources.Video_Display_Loading_Message;
        }
        else if (!showProgress && IsloadingIconExecuting)
        {
            ShowProgress = false;
            IsloadingIconExecuting = false;
        }
    }

    private void NavigateToWindowsSettings()
    {
        // Starts the Windows Control Panel display settings applet.
        Process.Start("control", "desk.cpl");
    }

    /// <summary>
    /// Saves the dismissal in the configuration, so DisplayHdrAlert stops showing the banner
    /// afterward.
    /// </summary>
    private void HdrAlertClose()
    {
        _configuration.DisplayStickyBanner = false;
        IsHDRAlertDisplayed = false;
    }

    [ExcludeFromCodeCoverage]
    private void OnProgressRingTextBlockLoadedCommand(object obj)
    {
        if (obj is not UXTextBlock textBlock)
        {
            return;
        }

        _progressingTextBlock = textBlock;
        textBlock.Focusable = true;
        textBlock.Focus();
    }
}
