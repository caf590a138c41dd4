/*
 * Code-behind that binds the preinstalled-applications view to a view model resolved from
 * DiContainer. It sends mouse-wheel input over the software list to the outer instScroll viewer,
 * so the page scrolls as a whole.
 */
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.ThickClient.Plugin.Constants;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Views
{
    /// <summary>
    /// Interaction logic for PreInstalledApplicationsView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PreInstalledApplicationsView : System.Windows.Controls.UserControl
    {
        //=========================================
        // Private Views
        private readonly IPreInstalledApplicationsViewModel ViewModel;

        //=========================================
        // Constructor
        public PreInstalledApplicationsView()
        {
            InitializeComponent();
            try
            {
                ViewModel = DiContainer.Default.GetService<IPreInstalledApplicationsViewModel>();
                DataContext = ViewModel;
            }
            catch
            {
            }
        }

        private void instScroll_Loaded(object sender, RoutedEventArgs e)
        {
            // The true argument makes this handler fire even for wheel events the list has already
            // handled.
            SoftwareList.AddHandler(MouseWheelEvent, (RoutedEventHandler)MyMouseWheelH, true);
        }

        private void MyMouseWheelH(Object sender, RoutedEventArgs e)
        {
            double delta = ((MouseWheelEventArgs)e).Delta;

            // Update vertical position of the scroll viewer
            double offset = instScroll.VerticalOffset;
            // Subtracting delta moves the content with the wheel: at offset 200 a delta of 120
            // scrolls up to 80, and a delta of -120 scrolls down to 320.
            instScroll.ScrollToVerticalOffset(offset - delta);
        }
    }
}
