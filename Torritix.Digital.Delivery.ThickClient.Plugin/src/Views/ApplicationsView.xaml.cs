/*
 * Code-behind for a user control that resolves its applications view model from the shared
 * DiContainer and sets it as the data context, so the XAML bindings work against that model.
 */
using System.Diagnostics.CodeAnalysis;

using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Views
{
    /// <summary>
    /// Interaction logic for ApplicationsView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ApplicationsView : System.Windows.Controls.UserControl
    {
        //=========================================
        // Private Views

        private readonly IApplicationsViewModel ApplicationsViewModel;

        public ApplicationsView()
        {
            InitializeComponent();

            // If resolution throws, the exception is swallowed, which leaves the field null and
            // DataContext unset.
            try
            {
                ApplicationsViewModel = DiContainer.Default.GetService<IApplicationsViewModel>();
                DataContext = ApplicationsViewModel;
            }
            catch
            {
            }
        }
    }
}
