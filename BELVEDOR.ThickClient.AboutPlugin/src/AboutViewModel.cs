/*
 * Supplies the About page's bindable state. The constructor builds each display text from the
 * localization manager's resources, falling back to the compiled resources, and loads product info
 * once from IProductInfoService. It also creates the link and done commands and takes the log
 * collector plugin's UI element if that plugin is loaded. OpenUrl maps a link name to a URL and
 * hands it to the shell, while OnOkCommand returns to the home page. AboutPlugin registers this
 * class as a singleton and calls UnloadAboutPluginLogCollectorUI when deactivated, which forwards
 * to the same collector plugin.
 */
using System.Data;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using System.Windows;
using System.Windows.Input;
using BELVEDOR.Resources;
using BELVEDOR.ThickClient.Interfaces;
using IConsole = Torritix.Client.Framework.UX.WPF.IConsole;

namespace BELVEDOR.ThickClient.AboutPlugin
{
    /// <summary>
    /// View model inner workings of the page/view using Model-View-ViewModel Pattern
    /// </summary>
    public class AboutViewModel : ObservableObject, IAboutViewModel
    {
        private readonly IConsole _console;
        private readonly ILog _log;
        /// <summary>
        /// Taken straight from the compiled resources, without the localization lookup that the
        /// other texts go through.
        /// </summary>
        private string _copyrightText = BELVEDOR.Resources.Resources.CopyRight_Text;
        /// <summary>
        /// Nullable backing field; the MainText getter turns null into an empty string.
        /// </summary>
        private string? _mainText;
        private string _licenseAgreementText;
        private string _privacyNoticeText;
        private string _disclaimerText;
        private string _okText = BELVEDOR.Resources.Resources.Done_Button;
        private FrameworkElement? _aboutPluginLogCollectorUI;
        private ICommand? _okCommand;
        private ICommand? _linkCommand;

        /// <summary>
        /// OpenUrl compares these link names against the command parameter; any other value,
        /// including null, opens the default URL.
        /// </summary>
        private const string LicenseAgreementReName = "Url_LicenseAgreement";
        private const string PrivacyNoticeReName = "Url_PrivacyNotice";

        public IProductInfo ProductInfo { get; }

        public string CopyrightText
        {
            get => _copyrightText;
            set { SetProperty(ref _copyrightText, value); }
        }

        public string MainText
        {
            get => _mainText ?? string.Empty;
            set { SetProperty(ref _mainText, value); }
        }

        public string LicenseAgreementText
        {
            get => _licenseAgreementText;
            set { SetProperty(ref _licenseAgreementText, value); }
        }

        public string PrivacyNoticeText
        {
            get => _privacyNoticeText;
            set { SetProperty(ref _privacyNoticeText, value); }
        }

        public string DisclaimerText
        {
            get => _disclaimerText;
            set { SetProperty(ref _disclaimerText, value); }
        }

        public string OkText
        {
            get => _okText;
            set { SetProperty(ref _okText, value); }
        }
        public ICommand LinkCommand
        {
            // The constructor assigns both commands, so the null-forgiving getters return non-null
            // once construction finishes.
            get => _linkCommand!;
            set { SetProperty(ref _linkCommand, value); }
        }
        public ICommand OkCommand
        {
            get => _okCommand!;
            set { SetProperty(ref _okCommand, value); }
        }

        public FrameworkElement? AboutPluginLogCollectorUI
        {
            get => _aboutPluginLogCollectorUI;
            // Only the constructor sets this, and it stays null when no collector plugin is found.
            private set { SetProperty(ref _aboutPluginLogCollectorUI, value); }
        }

        /// <summary>
        /// Constructor to view model, since our view is associated with this view model, this receives the logger and
        /// console objects and initializes the texts, commands and product info
        /// </summary>
        /// <param name="console"></param>
        /// <param name="log"></param>
        /// <param name="productInfoService">Implements <see cref="IProductInfoService"/></param>
        public AboutViewModel(IConsole console, ILog log, IProductInfoService productInfoService)
        {
            _console = Requires.NotNull(console, nameof(console));
            _log = Requires.NotNull(log, nameof(log));
            Requires.NotNull(productInfoService, nameof(productInfoService));
            // Null when the localization manager or its resource manager is absent or the key is
            // missing; string.Format then puts an empty string in place of the format item.
            var ApplicationName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName");
            // The ?? falls back to the compiled resource whenever the localized lookup yields
            // null, and the chosen text is used as a format string with the application name as
            // its only argument.
            _mainText = string.Format(LocalizationManager.Instance?.ResourceManager?.GetString("AboutView_Main_Text") ?? BELVEDOR.Resources.Resources.AboutView_Main_Text, ApplicationName);
            _licenseAgreementText =
                LocalizationManager.Instance?.ResourceManager?.GetString("AboutView_LicenseAgreement_Text") ?? BELVEDOR.Resources.Resources.AboutView_LicenseAgreement_Text;
            _privacyNoticeText = string.Format(LocalizationManager.Instance?.ResourceManager?.GetString("AboutView_PrivacyNotice_Text")??  BELVEDOR.Resources.Resources.AboutView_PrivacyNotice_Text, ApplicationName);
            _disclaimerText = LocalizationManager.Instance?.ResourceManager?.GetString("AboutView_Disclaimer_Text") ?? BELVEDOR.Resources.Resources.AboutView_Disclaimer_Text;
            // Read once here, so the page shows the values as they were when this view model was
            // created.
            ProductInfo = productInfoService.GetProductInfo();
            // The view's CommandParameter reaches OpenUrl as the link name.
            LinkCommand = new RelayCommand<string>(OpenUrl);
            OkCommand = new RelayCommand(OnOkCommand);
            //find the IAboutPluginLogCollector plugin
            var aboutPluginLogCollector = _console.PluginManager.FindPluginByType<IAboutPluginLogCollector>();

            //AboutPluginLogCollectorUI is being preloaded during AboutPlugin activation
            AboutPluginLogCollectorUI = aboutPluginLogCollector?.AboutPluginLogCollectorUI;
        }

        private void OnOkCommand()
        {
            _log.Info("Navigating back to home page");
            _console.ShowHomePage();
        }

        private void OpenUrl(string? urlResourceName)
        {
            // Default target, replaced only when the link name matches one of the two constants.
            string url = BELVEDOR.Resources.Resources.Url_Torritix;
            switch (urlResourceName)
            {
                case LicenseAgreementReName:
                    url = BELVEDOR.Resources.Resources.AboutView_Url_LicenseAgreement;
                    break;
                case PrivacyNoticeReName:
                    url = BELVEDOR.Resources.Resources.AboutView_Url_PrivacyNotice;
                    break;
            }
            // UseShellExecute lets the operating system open the URL with its default handler;
            // without it, Process.Start would try to run the URL as an executable file.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true,
            };
            Process.Start(startInfo);
        }
         //invoke IAboutPluginLogCollector.OnAboutPluginLogCollectorUnloaded
        public void UnloadAboutPluginLogCollectorUI()
        {
            // The plugin is looked up again here rather than cached; if none is loaded, nothing
            // happens.
            var aboutPluginLogCollector = _console.PluginManager.FindPluginByType<IAboutPluginLogCollector>();
            aboutPluginLogCollector?.OnAboutPluginLogCollectorUnloaded();
        }

    }
}
