/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Views
{
    [ExcludeFromCodeCoverage]
    public partial class DownloadAppLogsView : UserControl
    {
        public DownloadAppLogsView()
        {
            InitializeComponent();
        }
    }
}
