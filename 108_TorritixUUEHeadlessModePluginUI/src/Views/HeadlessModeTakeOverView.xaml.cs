using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.HeadlessModePlugin.UI.Views
{
    /// <summary>
    /// Interaction logic for HeadlessModeTakeOverView.xaml
    /// </summary>
    public partial class HeadlessModeTakeOverView : System.Windows.Controls.UserControl
    {
        #region Constructor
        /// <summary>
        /// HeadlessModeTakeOverView
        /// </summary>
        public HeadlessModeTakeOverView()
        {
            // Loads the XAML, which defines no content of its own.
            InitializeComponent();
        }
        #endregion Constructor
    }
}
