/*
 * Code-behind for a user control that exposes three bindable dependency properties and makes Enter
 * or Return act like a click on its tiles, check boxes and drop-downs. Each key handler marks
 * Enter as handled, then flips IsChecked on a toggle button or check box, or opens a combo box.
 * While a combo box list is open outside high-contrast mode, each item gets a KeyDown handler that
 * selects it and closes the list. Closing the list removes those handlers again.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.UUE.UICommon.Controls;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.OnLookerDetection.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class OnLookerDetection : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value is false until a binding sets it.
        /// </summary>
        public static readonly DependencyProperty IsODSnoozeEnabledProperty = DependencyProperty.Register(nameof(IsODSnoozeEnabled), typeof(bool),
            typeof(OnLookerDetection));

        public bool IsODSnoozeEnabled
        {
            get { return (bool)GetValue(IsODSnoozeEnabledProperty); }
            set { SetValue(IsODSnoozeEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsOdToggleOnProperty = DependencyProperty.Register(nameof(IsOdToggleOn), typeof(bool),
            typeof(OnLookerDetection));

        public bool IsOdToggleOn
        {
            get => (bool)GetValue(IsOdToggleOnProperty);
            set { SetValue(IsOdToggleOnProperty, value); }
        }

        /// <summary>
        /// With no metadata the default is Visibility.Visible, the first value of the enum.
        /// </summary>
        public static readonly DependencyProperty OdPromptVisibilityProperty =
            DependencyProperty.Register(nameof(OdPromptVisibility), typeof(Visibility),
                typeof(OnLookerDetection));

        public Visibility OdPromptVisibility
        {
            get { return (Visibility)GetValue(OdPromptVisibilityProperty); }
            set { SetValue(OdPromptVisibilityProperty, value); }
        }

        public OnLookerDetection()
        {
            InitializeComponent();
        }

        private void KeyDown_OnScreenEffectTile(object sender, KeyEventArgs e)
        {
            // Keys other than Enter or Return are left unhandled for other handlers.
            if (Key.Enter != e.Key && Key.Return != e.Key)
            {
                return;
            }

            // Marked handled even when the sender is not a matching button, so Enter stops here
            // for any sender.
            e.Handled = true;

            if (sender is ToggleIconButton iconButtonToBeClicked)
            {
                // Flips the state like a click: true becomes false and false becomes true, while
                // null (indeterminate) stays null.
                iconButtonToBeClicked.IsChecked = iconButtonToBeClicked.IsChecked is null ? null : !iconButtonToBeClicked.IsChecked;
            }
        }



        private void ODSnoozeTimerDropdown_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Enter != e.Key && Key.Return != e.Key)
            {
                return;
            }

            e.Handled = true;

            if (sender is UXComboBox comboListOnBeClicked)
            {
                // Enter opens the list rather than changing the selection; the item handlers
                // attached on opening take over from there.
                comboListOnBeClicked.IsDropDownOpen = true;
            }
        }

        private void OdPreference_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Enter != e.Key && Key.Return != e.Key)
            {
                return;
            }

            e.Handled = true;

            if (sender is UXCheckBox checkBoxToBeClicked)
            {
                checkBoxToBeClicked.IsChecked = checkBoxToBeClicked.IsChecked is null ? null : !checkBoxToBeClicked.IsChecked;
            }
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // In high-contrast mode no item handlers are attached, so Enter on an item gets only
            // the combo box's own behaviour.
            if (!SystemParameters.HighContrast)
            {
                var combobox = sender as UXComboBox;

                if (combobox is null)
                {
                    return;
                }

                foreach (ComboBoxItem item in combobox.Items)
                {
                    item.KeyDown += ComboBoxItem_KeyDown;
                }
            }
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var combobox = sender as UXComboBox;

            if (combobox is null)
            {
                return;
            }

            foreach (ComboBoxItem item in combobox.Items)
            {
                // Detaches what opening attached, so repeated openings do not stack handlers on
                // the same items.
                item.KeyDown -= ComboBoxItem_KeyDown;
            }
        }

        private void ComboBoxItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Enter == e.Key || Key.Return == e.Key)
            {
                if (sender is ComboBoxItem { } item)
                {
                    e.Handled = true;
                    item.IsSelected = true;

                    // The list closes only when the item's logical parent is a UXComboBox;
                    // otherwise only the selection changes.
                    if (item.Parent is UXComboBox parent)
                    {
                        parent.IsDropDownOpen = false;
                    }
                }
            }
        }

        private void KeyDown_OnSafeScreenTile(object sender, KeyEventArgs e)
        {
            if (Key.Enter != e.Key && Key.Return != e.Key)
            {
                return;
            }

            e.Handled = true;

            // Matches the UserControls ToggleIconButton by its full name, a different type from
            // the one used for screen-effect tiles.
            if (sender is Torritix.UUE.UICommon.UserControls.ToggleIconButton iconButtonToBeClicked)
            {
                iconButtonToBeClicked.IsChecked = iconButtonToBeClicked.IsChecked is null ? null : !iconButtonToBeClicked.IsChecked;
            }
        }
    }
}
