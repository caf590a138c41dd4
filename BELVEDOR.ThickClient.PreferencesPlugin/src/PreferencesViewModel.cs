using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Microsoft;
using BELVEDOR.Manager.Interfaces;
using BELVEDOR.ThickClient.Interfaces;
using BELVEDOR.ThickClient.PreferencesPlugin.Interfaces;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// The Preferences page: the privacy-notice (telemetry consent) and notification switches, and the theme choice.
    /// The switches write through the telemetry consent and notification preference services.
    /// </summary>
    public class PreferencesViewModel : ObservableObject, IPreferencesViewModel
    {
        private const string TelemetryConsentPagePluginId = "{80B32010-684C-46AF-98B4-2AC5C1FED3C1}";
        private readonly IConsole _console;
        private readonly ILog _log;
        private readonly ITelemetryConsentService _telemetryConsentService;
        private readonly INotificationPreferenceService _notificationPreferenceService;
        private readonly ISystrayDetails _systrayDetails;
        private readonly IThickClientTheme _thickClientTheme;
        private string _privacyCopyText = BELVEDOR.Resources.Resources.Preferences_PrivacyCopy_Text;
        private string _notificationsCopyText = BELVEDOR.Resources.Resources.Preferences_NotificationsCopy_Text;
        private string _notificationsToolTip = BELVEDOR.Resources.Resources.Preferences_Notifications_ToolTip;
        private bool? _isPrivacyNoticeChecked;
        private bool _isNotificationsChecked;
        private ICommand _privacyNoticeCommand;
        private bool _privacyNoticeIsExpanded;
        private bool _notificationsIsExpanded;
        private bool _isNotificationsVisible;
        private bool _isInterfaceThemeVisible;
        private bool _interfaceThemeIsExpanded;
        private bool _isLightThemeChecked;
        private bool _isDarkThemeChecked;
        private bool _isSystemDefaultChecked;
        private bool _isNotificationsTooltipVisible;
        private FrameworkElement _preferencesCustomContentUI;
        private bool _retrieving;

        public PreferencesViewModel(
            IConsole console,
            ILog log,
            ITelemetryConsentService telemetryConsentService,
            INotificationPreferenceService notificationPreferenceService,
            ISystrayDetails systrayDetails = null,
            IThickClientTheme thickClientTheme = null)
        {
            _console = Requires.NotNull(console, nameof(console));
            _log = Requires.NotNull(log, nameof(log));
            _telemetryConsentService = Requires.NotNull(telemetryConsentService, nameof(telemetryConsentService));
            _notificationPreferenceService = Requires.NotNull(notificationPreferenceService, nameof(notificationPreferenceService));
            _systrayDetails = systrayDetails;
            _thickClientTheme = thickClientTheme;
            _isNotificationsVisible = systrayDetails != null;
            _isInterfaceThemeVisible = thickClientTheme != null;
            _privacyNoticeCommand = new RelayCommand(() => _console.ShowPluginById(TelemetryConsentPagePluginId));
            _telemetryConsentService.TelemetryConsentValueChanged += TelemetryConsentService_TelemetryConsentValueChanged;
        }

        public string PrivacyCopyText { get => _privacyCopyText; set => SetProperty(ref _privacyCopyText, value); }

        public string NotificationsCopyText { get => _notificationsCopyText; set => SetProperty(ref _notificationsCopyText, value); }

        public bool? IsPrivacyNoticeChecked
        {
            get => _isPrivacyNoticeChecked;
            set
            {
                if (SetProperty(ref _isPrivacyNoticeChecked, value) && !_retrieving && value.HasValue)
                {
                    _ = SaveAsync(() => _telemetryConsentService.UpdateTelemetryConsentValueUnelevatedAsync(value.Value, CancellationToken.None), nameof(IsPrivacyNoticeChecked));
                }
            }
        }

        public bool IsNotificationsChecked
        {
            get => _isNotificationsChecked;
            set
            {
                if (SetProperty(ref _isNotificationsChecked, value) && !_retrieving && _systrayDetails != null)
                {
                    _ = SaveAsync(() => _notificationPreferenceService.SetNotificationPreferenceAsync(_systrayDetails.SystrayId, NotificationPriority.Normal, value), nameof(IsNotificationsChecked));
                }
            }
        }

        public ICommand PrivacyNoticeCommand { get => _privacyNoticeCommand; set => SetProperty(ref _privacyNoticeCommand, value); }

        public bool PrivacyNoticeIsExpanded { get => _privacyNoticeIsExpanded; set => SetProperty(ref _privacyNoticeIsExpanded, value); }

        public bool NotificationsIsExpanded { get => _notificationsIsExpanded; set => SetProperty(ref _notificationsIsExpanded, value); }

        public bool IsNotificationsVisible { get => _isNotificationsVisible; set => SetProperty(ref _isNotificationsVisible, value); }

        public bool IsInterfaceThemeVisible { get => _isInterfaceThemeVisible; set => SetProperty(ref _isInterfaceThemeVisible, value); }

        public bool InterfaceThemeIsExpanded { get => _interfaceThemeIsExpanded; set => SetProperty(ref _interfaceThemeIsExpanded, value); }

        public bool IsLightThemeChecked
        {
            get => _isLightThemeChecked;
            set { if (SetProperty(ref _isLightThemeChecked, value) && value) { SelectTheme(ColorThemeType.LightTheme); } }
        }

        public bool IsDarkThemeChecked
        {
            get => _isDarkThemeChecked;
            set { if (SetProperty(ref _isDarkThemeChecked, value) && value) { SelectTheme(ColorThemeType.DarkTheme); } }
        }

        public bool IsSystemDefaultChecked
        {
            get => _isSystemDefaultChecked;
            set { if (SetProperty(ref _isSystemDefaultChecked, value) && value) { SelectTheme(null); } }
        }

        public ImageSource LightThemeImage { get; }

        public ImageSource DarkThemeImage { get; }

        public ImageSource SystemDefaultImage { get; }

        public FrameworkElement PreferencesCustomContentUI
        {
            get => _preferencesCustomContentUI;
            private set => SetProperty(ref _preferencesCustomContentUI, value);
        }

        public bool IsNotificationsTooltipVisible { get => _isNotificationsTooltipVisible; set => SetProperty(ref _isNotificationsTooltipVisible, value); }

        public string NotificationsToolTip { get => _notificationsToolTip; set => SetProperty(ref _notificationsToolTip, value); }

        /// <summary>
        /// Reads the stored consent, notification preference and theme into the switches without writing them back.
        /// </summary>
        public async Task RetrieveUserSelection()
        {
            _retrieving = true;
            try
            {
                IsPrivacyNoticeChecked = await _telemetryConsentService.GetTelemetryConsentValueAsync();
                if (_systrayDetails != null)
                {
                    IsNotificationsChecked = await _notificationPreferenceService.GetNotificationPreferenceAsync(_systrayDetails.SystrayId, NotificationPriority.Normal);
                }

                if (_thickClientTheme != null)
                {
                    var theme = _thickClientTheme.SelectedTheme;
                    IsSystemDefaultChecked = theme == null;
                    IsLightThemeChecked = theme == ColorThemeType.LightTheme;
                    IsDarkThemeChecked = theme == ColorThemeType.DarkTheme;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"{nameof(RetrieveUserSelection)} failed");
                IsPrivacyNoticeChecked = null;
            }
            finally
            {
                _retrieving = false;
            }
        }

        public void UnloadPreferencesCustomContentUI()
        {
            PreferencesCustomContentUI = null;
        }

        public void Dispose()
        {
            _telemetryConsentService.TelemetryConsentValueChanged -= TelemetryConsentService_TelemetryConsentValueChanged;
        }

        private void SelectTheme(ColorThemeType? theme)
        {
            if (!_retrieving && _thickClientTheme != null)
            {
                _thickClientTheme.SelectedTheme = theme;
            }
        }

        private async Task SaveAsync(Func<Task> save, string name)
        {
            try
            {
                await save();
            }
            catch (Exception ex)
            {
                _log.Error(ex, $"Saving {name} failed");
            }
        }

        private void TelemetryConsentService_TelemetryConsentValueChanged(object sender, EventArgs e)
        {
            _ = RetrieveUserSelection();
        }
    }
}
