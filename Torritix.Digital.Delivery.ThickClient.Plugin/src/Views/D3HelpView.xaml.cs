/*
 * Code-behind for the help view that resolves the help view model from DiContainer, stores it and
 * sets it as the data context for the XAML bindings.
 */
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Views
{
    /// <summary>
    /// Interaction logic for D3HelpView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class D3HelpView : System.Windows.Controls.UserControl
    {
        //=========================================
        // Private Views
        private readonly ID3HelpViewModel ViewModel;

        //=========================================
        // Constructor
        public D3HelpView()
        {
            InitializeComponent();
            // A failed resolution is swallowed, so the view still constructs but with a null
            // ViewModel and no DataContext.
            try
            {
                ViewModel = DiContainer.Default.GetService<ID3HelpViewModel>();
                DataContext = ViewModel;
            }
            catch
            {
            }
        }
    }
}
