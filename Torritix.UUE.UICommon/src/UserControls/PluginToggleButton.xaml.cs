/*
 * Wraps a switch that turns a plugin on or off and can dim and disable the header grid it sits in.
 * Clicks and Return or Space key presses write IsToggleSwitchEnabledForPlugin. That setter always
 * raises the bubbling OnEnableDisableButtonChecked event, so handlers run even when the value is
 * unchanged. IsDisablePluginHeader applies the header state when it is set and again on every
 * visibility change. This means the state takes effect once the control sits in a UXContentControl
 * inside a Grid, even if that parent chain did not exist when the property was set.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using Torritix.UUE.UICommon.Interfaces;
using Torritix.UUE.UICommon.Languages;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Interaction logic for PluginToggleButton.Xaml
    /// </summary>
    public partial class PluginToggleButton : UserControl, IPluginToggleButton
    {
        /// <summary>
        /// Registered without metadata, so its default is false. Bindings and styles write through
        /// SetValue directly, so only the CLR setter below raises OnEnableDisableButtonChecked.
        /// </summary>
        public static readonly DependencyProperty IsToggleSwitchEnabledForPluginProperty =
            DependencyProperty.Register("IsToggleSwitchEnabledForPlugin", typeof(bool),
                typeof(PluginToggleButton));

        public static readonly DependencyProperty AutomationPropertiesNameProperty =
            DependencyProperty.Register("AutomationPropertiesName", typeof(string),
                typeof(PluginToggleButton));

        public static readonly DependencyProperty AutomationPropertiesIdProperty =
            DependencyProperty.Register("AutomationPropertiesId", typeof(string),
                typeof(PluginToggleButton));

        /// <summary>
        /// Bubbles, so any ancestor can handle the switch change without a reference to this
        /// control.
        /// </summary>
        public static readonly RoutedEvent OnEnableDisableButtonCheckedEvent =
            EventManager.RegisterRoutedEvent("OnEnableDisableButtonChecked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PluginToggleButton));

        public static readonly DependencyProperty IsShowEnableDisableSwitchProperty =
            DependencyProperty.Register("IsShowEnableDisableSwitch", typeof(bool),
                typeof(PluginToggleButton));

        public static readonly DependencyProperty IsShowPluginInfoIconProperty =
            DependencyProperty.Register("IsShowPluginInfoIcon", typeof(bool),
                typeof(PluginToggleButton));

        public static readonly DependencyProperty PluginInfoToolTipProperty =
            DependencyProperty.Register("PluginInfoToolTip", typeof(string),
                typeof(PluginToggleButton));

        public static readonly DependencyProperty IsDisablePluginHeaderProperty =
            DependencyProperty.Register("IsDisablePluginHeader", typeof(bool),
                typeof(PluginToggleButton));

        public PluginToggleButton()
        {
            InitializeComponent();
            // Goes through the CLR setter, so the event is raised once during construction, before
            // handlers from outside are attached.
            IsToggleSwitchEnabledForPlugin = false;
            // Overrides the registered default of false, so the switch is shown unless a user
            // turns it off.
            IsShowEnableDisableSwitch = true;
            // Does nothing unless Parent is already a UXContentControl inside a Grid. The
            // IsVisibleChanged handler applies the state again later.
            DisableEnablePluginHeader(false);
            IsVisibleChanged += PluginToggleButton_IsVisibleChanged;
        }

        public bool IsToggleSwitchEnabledForPlugin
        {
            get
            {
                return (bool)GetValue(IsToggleSwitchEnabledForPluginProperty);
            }
            set
            {
                SetValue(IsToggleSwitchEnabledForPluginProperty, value);
                // Raised on every assignment, including one that writes the same value again.
                RaiseEvent(new RoutedEventArgs(OnEnableDisableButtonCheckedEvent));
            }
        }

        public string? AutomationPropertiesName
        {
            get
            {
                return (string?)GetValue(AutomationPropertiesNameProperty);
            }
            set
            {
                SetValue(AutomationPropertiesNameProperty, value);
            }
        }

        public string? AutomationPropertiesId
        {
            get
            {
                return (string?)GetValue(AutomationPropertiesIdProperty);
            }
            set
            {

                SetValue(AutomationPropertiesIdProperty, value);
            }
        }

        public event RoutedEventHandler OnEnableDisableButtonChecked
        {
            add
            {
                AddHandler(OnEnableDisableButtonCheckedEvent, value);
            }
            remove
            {
                RemoveHandler(OnEnableDisableButtonCheckedEvent, value);
            }
        }

        public bool IsShowEnableDisableSwitch
        {
            get => (bool)GetValue(IsShowEnableDisableSwitchProperty);
            set => SetValue(IsShowEnableDisableSwitchProperty, value);
        }

        public bool IsShowPluginInfoIcon
        {
            get => (bool)GetValue(IsShowPluginInfoIconProperty);
            set => SetValue(IsShowPluginInfoIconProperty, value);
        }

        public string? PluginInfoToolTip
        {
            get => (string?)GetValue(PluginInfoToolTipProperty);
            set => SetValue(PluginInfoToolTipProperty, value);
        }

        public bool IsDisablePluginHeader
        {
            get => (bool)GetValue(IsDisablePluginHeaderProperty);
            set
            {
                SetValue(IsDisablePluginHeaderProperty, value);
                // Only has an effect if the parent chain is already in place. Otherwise the
                // visibility handler applies the value later.
                DisableEnablePluginHeader(value);
            }
        }

        public void SetFocusToToggleSwitch()
        {
            pluginToggleButton.Focus();
        }

        /// <summary>
        /// Acts only when the direct parent is a UXContentControl whose own parent is a Grid;
        /// otherwise nothing changes. Disabling the grid also disables its descendants, which
        /// include this control. For example, true sets opacity 0.15 and disables the grid, and
        /// false restores opacity 1 and enables it.
        /// </summary>
        private void DisableEnablePluginHeader(bool pluginState)
        {
            if (Parent is UXContentControl contentControl && contentControl.Parent is Grid grid)
            {
                if (pluginState)
                {
                    grid.Opacity = 0.15;
                    grid.IsEnabled = false;
                }
                else
                {
                    grid.Opacity = 1;
                    grid.IsEnabled = true;
                }
            }
        }

        private void pluginToggleButton_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Space flip the state; every other key is ignored.
            if (e.Key != Key.Return && e.Key != Key.Space)
            {
                return;
            }

            IsToggleSwitchEnabledForPlugin = !IsToggleSwitchEnabledForPlugin;
        }

        private void pluginToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked, the indeterminate state of a three-state button, leaves the plugin
            // state unchanged.
            if (pluginToggleButton.IsChecked != null)
            {
                IsToggleSwitchEnabledForPlugin = Convert.ToBoolean(pluginToggleButton.IsChecked);
            }
        }

        private void PluginToggleButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both becoming visible and becoming hidden, and applies the current
            // IsDisablePluginHeader value each time.
            DisableEnablePluginHeader(IsDisablePluginHeader);
        }
    }
}
