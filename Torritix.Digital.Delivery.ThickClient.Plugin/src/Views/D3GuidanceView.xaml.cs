/*
 * Code-behind that binds the guidance view to a view model resolved from DiContainer and runs the
 * model's LoadedCommand each time the control loads. When either list gains focus, the item
 * containing the focused element is selected, and an empty selection falls back to the first item.
 */
using Torritix.Digital.Delivery.Core.Helper;
using Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Views
{
    /// <summary>
    /// Interaction logic for D3GuidanceView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class D3GuidanceView : System.Windows.Controls.UserControl
    {
        //=========================================
        // Private Views
        private readonly ID3GuidanceViewModel ViewModel;

        //=========================================
        // Constructor
        public D3GuidanceView()
        {
            InitializeComponent();
            try
            {
                ViewModel = DiContainer.Default.GetService<ID3GuidanceViewModel>();
                DataContext = ViewModel;
            }
            catch
            {
            }
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the stored field, so nothing runs if resolution failed in the constructor;
            // unlike the constructor, this does not catch exceptions from the command.
            ViewModel?.LoadedCommand.Execute(null);

        }

        private void GuidanceGroups_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            setSelectedIndex(sender, e);
        }

        private void StepList_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            setSelectedIndex(sender, e);
        }

        private static void setSelectedIndex(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is ListView listView)
            {
                if (e.OriginalSource is FrameworkElement source)
                {
                    // Maps the focused element to its ListViewItem; an index of -1 or one equal to
                    // the current selection leaves SelectedIndex as it is, so it is only written
                    // when it would change.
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
                        // With five items and none selected, focus on the list itself selects
                        // index 0; an empty list stays at -1.
                        listView.SelectedIndex = 0;
                    }
                }
            }
        }
    }
}
