using System.Windows;
using System.Windows.Controls;
using Torritix.UUE.NonApplicableSystemPlugin.UI.Interfaces;
using Torritix.UUE.UICommon.Base;

namespace Torritix.UUE.NonApplicableSystemPlugin.UI.Views
{
    /// <summary>
    /// Interaction logic for NonApplicableSystemTakeOverView.xaml
    /// </summary>
    public partial class NonApplicableSystemTakeOverView : UserControl
    {
        /// <summary>
        /// The markup binds the Close and Uninstall buttons to the view model the plugin registered.
        /// </summary>
        public NonApplicableSystemTakeOverView()
        {
            InitializeComponent();
            DataContext = IocContainer.GetService<INonApplicableSystemTakeOverViewModel>();
        }
    }
}
