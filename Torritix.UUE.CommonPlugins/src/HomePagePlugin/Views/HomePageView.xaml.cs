/*
 * Code-behind for the home page. It sets up the view model as the data context, and when a
 * button's text block loads it adds an ellipsis to text that overflows and shows the full text in
 * a tooltip.
 */
using Torritix.Client.Framework.Common;
using Torritix.UUE.CommonPlugins.HomePagePlugin.Helpers;
using Torritix.UUE.CommonPlugins.HomePagePlugin.ViewModels;
using Torritix.UUE.CoreCommon.Monitor.Interfaces;
using Torritix.UUE.CoreCommon.Utilities;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Views
{
    /// <summary>
    /// Interaction logic for HomePageView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class HomePageView : UserControl
    {
        private TextMeasurementHelper _textMeasurementHelper;
        public HomePageView(
                    IDeviceInfoProvider deviceInfoProvider,
                    ILog log,
                    IPluginManager pluginManager,
                    IMonitorRepository monitorRepository,
                    ILauncherWrapper launcherWrapper)
        {
            InitializeComponent(); 
            // The view model starts loading device data in its own constructor, so bindings pick
            // up the values as each one arrives.
            DataContext = new HomePageViewModel(deviceInfoProvider,log,pluginManager, monitorRepository, launcherWrapper);
            _textMeasurementHelper = new TextMeasurementHelper();
        }

        private void OnButtonTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Torritix.Client.Framework.UX.WPF.Controls.UXTextBlock buttonTextBlock)
            {
                // Text counts as trimmed only when it is wider than 230 and at least as wide as
                // the block. Example: text 260 wide in a 250-wide block gets the ellipsis and
                // tooltip; text 220 wide does not.
                double widthThreshold = 230;
                if (_textMeasurementHelper.IsTextTrimmed(buttonTextBlock, widthThreshold))
                {
                    buttonTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    var tooltip = new Client.Framework.UX.WPF.Controls.UXToolTip { Content = buttonTextBlock.Text };
                    buttonTextBlock.ToolTip = tooltip;
                }
            }
        }
    }
}
