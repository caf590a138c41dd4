/*
 * Hosts a WebView2 that shows the privacy statement and keeps its text color matched to the app's
 * color theme. Only a navigation whose path matches the view model's WebViewSource loads in place;
 * other links, frame navigations and new-window requests are cancelled and opened by the shell.
 * Foreground colors are read once from application resources into hex strings, with white and
 * black as fallbacks. After each completed navigation or theme change, the matching color is
 * pushed into the page through its updateForeground script function. The theme subscription exists
 * only between Loaded and Unloaded.
 */
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Interaction logic for TelemetryConsent.xaml
    /// </summary>
    public partial class TelemetryConsent : UserControl
    {
        private const string DarkThemeForegroundColorKey = "ColorDarkThemeForeground"; 
        private const string LightThemeForegroundColorKey = "ColorLightThemeForeground";

        //white as a darkmode fallback since that's what DCF's base style does
        private string _darkThemeForegroundColor = "white";
        //black as a lightmode fallback since that's what DCF's base style does
        private string _lightThemeForegroundColor = "black";

        public TelemetryConsent()
        {
            InitializeComponent();

            // Extra CoreWebView2 handlers can only be attached once initialization has completed,
            // so that wiring lives in the completion handler.
            ConsentWebView.CoreWebView2InitializationCompleted += ConsentWebView_CoreWebView2InitializationCompleted;
            ConsentWebView.NavigationStarting += ConsentWebView_NavigationStarting;
            this.Loaded += TelemetryConsent_Loaded;
            this.Unloaded += TelemetryConsent_Unloaded;

            // Resource colors are read off the UI thread, so the white and black fallbacks apply
            // until that finishes.
            Task.Run(SetForegroundColorsFromResources);
        }

        private void TelemetryConsent_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and removing on Unloaded limits the static event's hold on
            // this control to the time it is shown.
            ResourceManager.ColorThemeChanged += OnColorThemeChanged;
        }

        private void TelemetryConsent_Unloaded(object sender, RoutedEventArgs e)
        {
            ResourceManager.ColorThemeChanged -= OnColorThemeChanged;
        }

        private void ConsentWebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Allow navigating to HTML privacy statement in local disk.
            if (DataContext is ITelemetryConsentViewModel viewModel &&
                !string.IsNullOrWhiteSpace(viewModel.WebViewSource))
            {
                var requestedUri = new Uri(e.Uri);
                var privacyStatementUri = new Uri(viewModel.WebViewSource);
                if (requestedUri.AbsolutePath == privacyStatementUri.AbsolutePath)
                {
                    // local html statement, not link
                    return;
                }
            }

            // Not loading html into web view; prevent WebView from opening system browser.
            e.Cancel = true;
            // The cancelled URI goes to the shell's default handler instead of loading inside the
            // control.
            Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
        }

        /// <summary>
        /// Each key is optional, and a missing key keeps its fallback. A present entry is cast to
        /// Color, so a value of another type under these keys throws.
        /// </summary>
        private void SetForegroundColorsFromResources()
        {
            if (Application.Current.Resources.Contains(LightThemeForegroundColorKey))
            {
                var lightThemeForegroundColor = (Color)Application.Current.Resources[LightThemeForegroundColorKey];
                _lightThemeForegroundColor = GetColorWithoutAlpha(lightThemeForegroundColor);
            }
            if (Application.Current.Resources.Contains(DarkThemeForegroundColorKey))
            {
                var darkThemeForegroundColor = (Color)Application.Current.Resources[DarkThemeForegroundColorKey];
                _darkThemeForegroundColor = GetColorWithoutAlpha(darkThemeForegroundColor);
            }
        }

        private static string GetColorWithoutAlpha(Color color)
        { 
            var colorWithoutAlpha = Color.FromArgb(color.A, color.R, color.G, color.B); //HTML only accepts #rrggbb
            // Only R, G and B are written, as two-digit uppercase hex, so alpha is dropped: ARGB
            // (255, 16, 32, 255) gives "#1020FF".
            return $"#{colorWithoutAlpha.R:X2}{colorWithoutAlpha.G:X2}{colorWithoutAlpha.B:X2}";
        }

        private void ConsentWebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            ConsentWebView.EnsureCoreWebView2Async(null, null);
            ConsentWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            ConsentWebView.CoreWebView2.FrameNavigationStarting += CoreWebView2_FrameNavigationStarting;
            ConsentWebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            UpdateWebViewForegroundColor();
        }

        /// <summary>
        /// Every frame navigation is cancelled and opened externally, with no exception made for
        /// the local statement.
        /// </summary>
        private void CoreWebView2_FrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            e.Cancel = true;
            Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
        }

        private static void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Marking the request handled stops WebView2 from opening its own window; the shell
            // opens the URI instead.
            e.Handled = true;
            Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
        }

        private void OnColorThemeChanged(object sender, ColorThemeType? newTheme)
        {
            UpdateWebViewForegroundColor();
        }

        private void UpdateWebViewForegroundColor()
        {
            // A null current theme becomes the enum's default value. Only the two light themes
            // choose the light-theme color, and every other value uses the dark one.
            var installedColorTheme = ResourceManager.CurrentlyInstalledColorUIThemeType.GetValueOrDefault();
            var textForegroundColor = installedColorTheme == ColorThemeType.LightTheme ||
                                      installedColorTheme == ColorThemeType.BlackTextonLightTheme
                ? _lightThemeForegroundColor
                : _darkThemeForegroundColor;

            // The script call is marshalled to the control's dispatcher because CoreWebView2 must
            // be used from the UI thread. The color string is embedded directly in the
            // updateForeground call.
            this.Dispatcher.InvokeAsync(() => ConsentWebView.CoreWebView2.ExecuteScriptAsync($"updateForeground(\"{textForegroundColor}\")"));
        }
    }
}
