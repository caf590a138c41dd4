/*
 * Code-behind that sets the error view's data context to the error view model resolved from
 * DiContainer, leaving it unset if resolution throws; no reference to the model is kept.
 */
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Views
{
    /// <summary>
    /// Interaction logic for D3ErrorView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class D3ErrorView : System.Windows.Controls.UserControl
    {
        //=========================================
        // Constructor
        public D3ErrorView()
        {
            InitializeComponent();
            try
            {
                DataContext = DiContainer.Default.GetService<ID3ErrorViewModel>();
            }
            catch
            {
            }

        }
    }
}
