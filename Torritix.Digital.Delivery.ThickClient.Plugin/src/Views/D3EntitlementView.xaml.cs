/*
 * Code-behind that binds the entitlement view to a view model resolved from DiContainer and turns
 * UI events into view-model commands. Loaded, Unloaded and the expander expand and collapse events
 * each resolve the view model again, run the matching command and swallow any exception.
 * Mouse-wheel input over the two inner lists is sent to the outer instScroll viewer, so the whole
 * page scrolls. When a list gains focus, the item holding the focused element becomes selected.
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
    /// Interaction logic for D3EntitlementView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class D3EntitlementView : System.Windows.Controls.UserControl
    {
        //=========================================
        // Private Views
        private readonly ID3EntitlementViewModel ViewModel;

        //=========================================
        // Constructor
        public D3EntitlementView()
        {
            InitializeComponent();
            // Resolution failures are swallowed; the view then has no DataContext, but the Loaded
            // and Unloaded hooks below are still attached.
            try
            {
                ViewModel = DiContainer.Default.GetService<ID3EntitlementViewModel>();
                DataContext = ViewModel;
            }
            catch
            {
            }
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model is fetched from the container again rather than taken from the
                // ViewModel field, and the null-conditional skips the command when the container
                // returns null.
                DiContainer.Default.GetService<ID3EntitlementViewModel>()?.UnLoadedCommand.Execute(null);
            }
            catch
            {
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DiContainer.Default.GetService<ID3EntitlementViewModel>()?.LoadedCommand.Execute(null);
            }
            catch
            {
            }            
        }

        private void instScroll_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing true registers for wheel events even after a list has marked them handled; a
            // list's own scrolling would otherwise keep them from reaching this code.
            SoftwareList.AddHandler(MouseWheelEvent, (RoutedEventHandler)MyMouseWheelH, true);
            GuidanceListGrid.AddHandler(MouseWheelEvent, (RoutedEventHandler)MyMouseWheelH, true);
        }

        private void MyMouseWheelH(Object sender, RoutedEventArgs e)
        {
            // The cast holds because this handler is only registered for MouseWheelEvent. Delta is
            // positive when the wheel turns away from the user, so with offset 300 and delta 120
            // the viewer moves to 180 and scrolls up.
            double delta = ((MouseWheelEventArgs)e).Delta;

            // Update vertical position of the scroll viewer
            double offset = instScroll.VerticalOffset;
            instScroll.ScrollToVerticalOffset(offset - delta);
        }

        private void EntitlementUXExpander_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                DiContainer.Default.GetService<ID3EntitlementViewModel>()?.EntitlementExpanderExpandedCommand.Execute(null);
            }
            catch
            {
            }
        }

        private void EntitlementUXExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                DiContainer.Default.GetService<ID3EntitlementViewModel>()?.EntitlementExpanderCollapsedCommand.Execute(null);
            }
            catch
            {
            }
        }

        private void GuidanceUXExpander_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                DiContainer.Default.GetService<ID3EntitlementViewModel>()?.GuidanceExpanderExpandedCommand.Execute(null);
            }
            catch
            {
            }
        }

        private void GuidanceUXExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            try
            {
                DiContainer.Default.GetService<ID3EntitlementViewModel>()?.GuidanceExpanderCollapsedCommand.Execute(null);
            }
            catch
            {
            }
        }

        private void SoftwareList_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            setSelectedIndex(sender, e);
        }

        private void GuidanceList_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            setSelectedIndex(sender, e);
        }

        private static void setSelectedIndex(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is ListView listView)
            {
                // ContainerFromElement walks up from the focused element to the ListViewItem
                // holding it; focus on a control inside the third item, for example, selects index
                // 2.
                if (e.OriginalSource is FrameworkElement source)
                {
                    if (listView.ContainerFromElement(source) is ListViewItem item)
                    {
                        int indexToSelect = listView.ItemContainerGenerator.IndexFromContainer(item);
                        if (indexToSelect != -1 && indexToSelect != listView.SelectedIndex)
                        {
                            listView.SelectedIndex = indexToSelect;
                        }
                    }
                    else if (listView.SelectedIndex == -1 && listView.Items.Count > 0)
                    {
                        // Focus landed on the list outside any item, so select the first item only
                        // when nothing is selected and the list is not empty; an existing
                        // selection is kept.
                        listView.SelectedIndex = 0;
                    }
                }
            }
        }
    }
}
