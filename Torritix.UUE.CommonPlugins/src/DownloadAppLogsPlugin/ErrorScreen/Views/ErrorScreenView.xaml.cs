using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.ErrorScreen.Views
{
    [ExcludeFromCodeCoverage]
    public partial class ErrorScreenView : UserControl
    {
        public ErrorScreenView()
        {
            InitializeComponent();
        }
    }
}
