/*
 * Code-behind for the application color view that only loads its XAML-defined content.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.VideoPlugin.UI.ApplicationColor.Views
{
    ///<summary>
    /// Interaction logic for ApplicationColorView.xaml
    ///</summary>
    [ExcludeFromCodeCoverage]
    public partial class ApplicationColorView : UserControl
    {
        public ApplicationColorView()
        {
            InitializeComponent();
        }
    }
}
