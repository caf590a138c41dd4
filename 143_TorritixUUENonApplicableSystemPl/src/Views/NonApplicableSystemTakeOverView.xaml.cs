using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.NonApplicableSystemPlugin.UI.Views
{
    /// <summary>
    /// Interaction logic for NonApplicableSystemTakeOverView.xaml
    /// </summary>
    public partial class NonApplicableSystemTakeOverView : UserControl
    {
        /// <summary>
        /// The markup declares no content of its own, so the UI comes entirely from styling or
        /// templates applied to this type.
        /// </summary>
        public NonApplicableSystemTakeOverView()
        {
            InitializeComponent();
        }
    }
}
