/*
 * A user control whose toggle state is the IsToggleOn dependency property, with assignments and
 * clicks announced through the bubbling OnToggleButtonChecked routed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Interaction logic for CustomizedToggleControl.xaml
    /// </summary>
    public partial class CustomizedToggleControl : UserControl
    {
        public static readonly DependencyProperty IsToggleOnProperty =
            DependencyProperty.Register("IsToggleOn", typeof(Boolean), typeof(CustomizedToggleControl));
        public static readonly RoutedEvent OnToggleButtonCheckedEvent =
            EventManager.RegisterRoutedEvent("OnToggleButtonChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomizedToggleControl));
        public CustomizedToggleControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Raises OnToggleButtonChecked on every assignment through this wrapper, changed or not;
        /// bindings and styles that write the dependency property directly bypass it and raise
        /// nothing.
        /// </summary>
        public bool IsToggleOn
        {
            get
            {
                return (bool)GetValue(IsToggleOnProperty);
            }
            set
            {
                SetValue(IsToggleOnProperty, value);
                RaiseEvent(new RoutedEventArgs(OnToggleButtonCheckedEvent));
            }
        }
        public event RoutedEventHandler OnToggleButtonChecked
        {
            add { AddHandler(OnToggleButtonCheckedEvent, value); }
            remove { RemoveHandler(OnToggleButtonCheckedEvent, value); }
        }
        /// <summary>
        /// Raises the event on click without assigning IsToggleOn here.
        /// </summary>
        private void CardToggleButton_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(OnToggleButtonCheckedEvent));
        }
    }
}
