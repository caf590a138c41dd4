/*
 * Code-behind for the page that the error plugin's PageType names; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.ErrorWindowPlugin.Views
{
    /// <summary>
    /// Interaction logic for ErrorWindowView.xaml
    /// </summary>
    public partial class ErrorWindowView : UserControl
    {
        public ErrorWindowView()
        {
            InitializeComponent();
        }
    }
}
