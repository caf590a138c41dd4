/*
 * Code-behind for the service loading user control; the constructor only loads the content
 * declared in the matching XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
namespace Torritix.UUE.CommonPlugins.ServiceLoadingPlugin.Views
{
    /// <summary>
    /// Interaction logic for ServiceLoadingView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ServiceLoadingView : UserControl
    {

        public ServiceLoadingView()
        {
            InitializeComponent();
        }

    }
}
