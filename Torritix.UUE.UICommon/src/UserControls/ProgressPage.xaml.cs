/*
 * Shows a progress message and, while ShowProgress is true, dims and disables the plugin header.
 * The header is found by walking up the visual tree and is taken as the first child of the nearest
 * DockPanel ancestor, cast to Border. The header state is applied from two places, the
 * ShowProgress change callback and the Loaded handler. Before loading, the tree walk can find no
 * DockPanel and leave the header untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Interaction logic for ProgressPage.Xaml
    /// </summary>
    public partial class ProgressPage : UserControl
    {
        // Using a DependencyProperty as the backing store for ShowProgress.
        public static readonly DependencyProperty ShowProgressProperty =
            DependencyProperty.Register("ShowProgress", typeof(bool),
                typeof(ProgressPage), new PropertyMetadata(false, OnShowProgressChanged));

        public static readonly DependencyProperty ProgressMessageProperty =
            DependencyProperty.Register("ProgressMessage", typeof(string),
                typeof(ProgressPage));

        /// <summary>
        /// Defaults to null, in which case the text block's Loaded handler runs nothing.
        /// </summary>
        public static readonly DependencyProperty ProgressingTextBlockLoadedCommandProperty =
            DependencyProperty.Register("ProgressingTextBlockLoadedCommand", typeof(ICommand),
            typeof(ProgressPage), new PropertyMetadata(null));
        public ProgressPage()
        {
            InitializeComponent();
            // Hooked so that the header state is applied once the control is in the tree and the
            // DockPanel can be found.
            Loaded += ProgressPage_Loaded;
        }

        public bool ShowProgress
        {
            get { return (bool)GetValue(ShowProgressProperty); }
            set { SetValue(ShowProgressProperty, value); }
        }

        public string? ProgressMessage
        {
            get { return (string?)GetValue(ProgressMessageProperty); }
            set { SetValue(ProgressMessageProperty, value); }
        }

        public ICommand ProgressingTextBlockLoadedCommand
        {
            get => (ICommand)GetValue(ProgressingTextBlockLoadedCommandProperty);
            set => SetValue(ProgressingTextBlockLoadedCommandProperty, value);
        }

        private void ShowHidePluginHeader(bool pluginState)
        {
            // Null when there is no Parent, no DockPanel ancestor, or an empty DockPanel. In each
            // of these cases the header is left as it is.
            Border sidePanel = TraverseToHeader();

            if (sidePanel != null)
            {
                if (pluginState)
                {
                    // progress is shown, dim and disable the plugin header
                    sidePanel.Opacity = 0.05;
                    sidePanel.IsEnabled = false;
                }
                else
                {
                    // progress is hidden, restore the plugin header
                    sidePanel.Opacity = 1;
                    sidePanel.IsEnabled = true;
                }
            }
        }

        // walk up to the enclosing DockPanel and return its first child as the header border
        private Border TraverseToHeader()
        {
            Border pluginHeaderControl = null;

            if (Parent != null)
            {
                // Starts from the logical Parent and then follows visual parents. It stops at the
                // first DockPanel, or at the root, where GetParent returns null.
                DependencyObject? parent = Parent;
                while (parent != null)
                {
                    parent = VisualTreeHelper.GetParent(parent);

                    if (parent is DockPanel)
                    {
                        break;
                    }
                }

                // If the walk reached the root, parent is null here. The null-conditional check
                // below then compares null with 0, which is false, so null is returned.
                DockPanel dockPanel = (DockPanel)parent;

                if (dockPanel?.Children.Count > 0)
                {
                    // This is a direct cast, so a first child that is not a Border throws
                    // InvalidCastException.
                    pluginHeaderControl = (Border)dockPanel.Children[0];
                }
            }
            return pluginHeaderControl;
        }

        private void ProgressingTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs ProgressingTextBlockLoadedCommand when the text block loads; with the default
            // null nothing is run.
            ProgressingTextBlockLoadedCommand?.Execute(sender);
        }

        private void ProgressPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the current value because the change callback never fires for the initial
            // default of false. It also fires only while the header may not yet be reachable.
            ShowHidePluginHeader(ShowProgress);
        }

        private static void OnShowProgressChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // A WPF change callback runs only when the value actually changes. For example,
            // setting false while the value is already false does not restore the header here.
            if (d is ProgressPage progressbarControl)
            {
                progressbarControl.ShowHidePluginHeader((bool)e.NewValue);
            }
        }
    }
}
