using System.Windows;
using System.Windows.Controls;
using Torritix.UUE.HeadlessModePlugin.UI.Interfaces;
using Torritix.UUE.UICommon.Base;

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
            // Loads the XAML: its Close button binds to the view model the plugin registered.
            InitializeComponent();
            DataContext = IocContainer.GetService<IHeadlessModeTakeOverViewModel>();
        }
        #endregion Constructor
    }
}
