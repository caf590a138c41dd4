/*
 * Code-behind for a lock settings control that exposes three boolean dependency properties and one
 * bubbling routed event to its host. Setting WalkAwayLockToggleOn, or the toggle handler firing,
 * raises OnWalkAwayLockToggleButtonChecked so ancestors can react. The stop-snooze handlers report
 * a click by setting IsStopSnoozeButtonClicked to true. The key handlers let Space or Enter open a
 * combo box's drop-down. While the list is open, they also let those keys select an item and close
 * the list.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.Languages;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.WalkAwayLock.Controls
{
    /// <summary>
    /// Interaction logic for WalkAwayLock.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class WalkAwayLock : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so each of these properties defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsOnSnoozeProperty = DependencyProperty.Register(nameof(IsOnSnooze), typeof(bool), typeof(WalkAwayLock));
        public static readonly DependencyProperty WalkAwayLockToggleOnProperty = DependencyProperty.Register(nameof(WalkAwayLockToggleOn), typeof(bool), typeof(WalkAwayLock));

        public static readonly DependencyProperty IsStopSnoozeButtonClickedProperty = DependencyProperty.Register(nameof(IsStopSnoozeButtonClicked), typeof(bool), typeof(WalkAwayLock));

        // Create a custom routed event
        public static readonly RoutedEvent OnWalkAwayLockToggleButtonCheckedEvent = EventManager.RegisterRoutedEvent(nameof(OnWalkAwayLockToggleButtonChecked),
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WalkAwayLock));

        public bool IsOnSnooze
        {
            get => (bool)GetValue(IsOnSnoozeProperty); set { SetValue(IsOnSnoozeProperty, value); }
        }

        public bool WalkAwayLockToggleOn
        {
            get => (bool)GetValue(WalkAwayLockToggleOnProperty);
            set
            {
                SetValue(WalkAwayLockToggleOnProperty, value);
                // Raised only when this CLR setter runs; a binding or SetValue call updates the
                // property without passing through here, so no event follows.
                RaiseEvent(new RoutedEventArgs(OnWalkAwayLockToggleButtonCheckedEvent));
            }
        }

        public bool IsStopSnoozeButtonClicked
        {
            get => (bool)GetValue(IsStopSnoozeButtonClickedProperty); set { SetValue(IsStopSnoozeButtonClickedProperty, value); }
        }

        public WalkAwayLock()
        {
            InitializeComponent();
        }

        private void StopSnoozeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only ever set to true here, so assigning true again while it is already true
            // produces no further change notification.
            IsStopSnoozeButtonClicked = true;
        }

        public event RoutedEventHandler OnWalkAwayLockToggleButtonChecked
        {
            add => AddHandler(OnWalkAwayLockToggleButtonCheckedEvent, value);
            remove => RemoveHandler(OnWalkAwayLockToggleButtonCheckedEvent, value);
        }

        // Handle the toggle event when control behaviour is implemented in xaml.cs file
        private void WalkAwayLock_OnToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OnWalkAwayLockToggleButtonCheckedEvent));
        }
        private void ComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking the key handled keeps the combo box's own Space/Enter handling from running
            // after the drop-down is opened.
            if (e.Key is System.Windows.Input.Key.Space or System.Windows.Input.Key.Enter)
            {
                e.Handled = true;
                var comboBox = sender as ComboBox;
                if (comboBox != null)
                {
                    comboBox.IsDropDownOpen = true;
                }
            }
        }
        private void LockTimer_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key is System.Windows.Input.Key.Space or System.Windows.Input.Key.Enter)
            {
                e.Handled = true;
                // Same as the ComboBox handler but requires the sender to be a UXComboBox; any
                // other sender leaves the key handled yet opens nothing.
                var comboBox = sender as UXComboBox;
                if (comboBox != null)
                {
                    comboBox.IsDropDownOpen = true;
                }
            }
        }
        private void KeyDown_OnStopSnoozeButton(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key is System.Windows.Input.Key.Space or System.Windows.Input.Key.Enter)
            {
                e.Handled = true;
                IsStopSnoozeButtonClicked = true;
            }
        }
        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marking GotFocus handled stops the focus event from bubbling to ancestor elements.
            e.Handled = true;
        }
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Item key handlers are attached only outside high-contrast mode, so there Space/Enter
            // on an item keeps the default behaviour.
            if (!SystemParameters.HighContrast)
            {
                var activeComboBox = sender as ComboBox;
                if (activeComboBox == null) return;
                // The foreach casts every item to ComboBoxItem, so the list must hold ComboBoxItem
                // instances or an InvalidCastException is thrown.
                foreach (ComboBoxItem comboBoxItem in activeComboBox.Items)
                {
                    comboBoxItem.KeyDown += ComboBoxItem_KeyDown;
                }
            }
        }

        /// <summary>
        /// Detaches without checking high contrast; removing a handler that was never attached has
        /// no effect.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var activeComboBox = sender as ComboBox;
            if (activeComboBox == null) return;
            foreach (ComboBoxItem comboBoxItem in activeComboBox.Items)
            {
                comboBoxItem.KeyDown -= ComboBoxItem_KeyDown;
            }
        }
        private void ComboBoxItem_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key is System.Windows.Input.Key.Space or System.Windows.Input.Key.Enter)
            {
                var comboBoxItem = sender as ComboBoxItem;
                if (comboBoxItem != null)
                {
                    e.Handled = true;
                    comboBoxItem.IsSelected = true;
                    // The drop-down is closed only when the item's logical parent is a UXComboBox;
                    // otherwise the item is selected but the list stays open.
                    var comboBox = comboBoxItem.Parent as UXComboBox;
                    if (comboBox != null)
                    {
                        comboBox.IsDropDownOpen = false;
                    }

                }
            }
        }
    }
}
