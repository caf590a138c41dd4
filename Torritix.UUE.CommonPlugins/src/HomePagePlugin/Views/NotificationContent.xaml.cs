/*
 * A user control whose markup is loaded by InitializeComponent; the home page view model passes a
 * new instance as the content of the support notification.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Views
{
    /// <summary>
    /// Interaction logic for NotificationContent.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class NotificationContent : UserControl
    {
        public NotificationContent()
        {
            InitializeComponent();
        }
    }
}
