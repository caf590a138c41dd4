/*
 * Hosts a plugin's page, made up of a title, a header with an optional on/off switch, and any
 * FeatureContent, with an automation name and id exposed for the XAML. The enable state lives in
 * IsToggleSwitchEnabledForPlugin and starts as true. A click on the card toggle raises the
 * bubbling OnEnableDisableButtonChecked event, while Return or Space flips the state directly. The
 * property setter raises no event, so the keyboard path changes the value without raising
 * OnEnableDisableButtonChecked.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Interaction logic for PluginViewControl.xaml
    /// </summary>
    public partial class PluginViewControl : UserControl
    {
        // Using a DependencyProperty as the backing store for Title.
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string),
                typeof(PluginViewControl));

        /// <summary>
        /// Has no metadata, so its default is false until set or bound.
        /// </summary>
        public static readonly DependencyProperty IsShowEnableDisableSwitchProperty =
            DependencyProperty.Register("IsShowEnableDisableSwitch", typeof(bool),
                typeof(PluginViewControl));

        // Using a DependencyProperty as the backing store for HeaderControlsVisibility.
        public static readonly DependencyProperty HeaderControlsVisibilityProperty =
            DependencyProperty.Register("HeaderControlsVisibility", typeof(Visibility),
                typeof(PluginViewControl));

        /// <summary>
        /// Registered with this control as owner, so it is a separate routed event from the one
        /// PluginToggleButton registers under the same name. Handlers must be attached to this one
        /// to hear clicks on this control.
        /// </summary>
        public static readonly RoutedEvent OnEnableDisableButtonCheckedEvent =
            EventManager.RegisterRoutedEvent("OnEnableDisableButtonChecked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(PluginViewControl));

        /// <summary>
        /// Its registered default is false, but the constructor sets it to true.
        /// </summary>
        public static readonly DependencyProperty IsToggleSwitchEnabledForPluginProperty =
            DependencyProperty.Register("IsToggleSwitchEnabledForPlugin", typeof(bool),
                typeof(PluginViewControl));

        /// <summary>
        /// Typed as object, so any element or data object can be placed as the plugin's content.
        /// </summary>
        public static readonly DependencyProperty FeatureContentProperty =
            DependencyProperty.Register("FeatureContent", typeof(object),
                typeof(PluginViewControl));

        public static readonly DependencyProperty AutomationPropertiesNameProperty =
            DependencyProperty.Register("AutomationPropertiesName", typeof(string),
                typeof(PluginViewControl));

        public static readonly DependencyProperty AutomationPropertiesIdProperty =
            DependencyProperty.Register("AutomationPropertiesId", typeof(string),
                typeof(PluginViewControl));

        public PluginViewControl()
        {
            InitializeComponent();
            // Overrides the registered default of false, so a new view starts with the plugin
            // enabled.
            IsToggleSwitchEnabledForPlugin = true;
        }
        public string? Title
        {
            get { return (string?)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsShowEnableDisableSwitch
        {
            get => (bool)GetValue(IsShowEnableDisableSwitchProperty);
            set => SetValue(IsShowEnableDisableSwitchProperty, value);
        }

        public Visibility HeaderControlsVisibility
        {
            get { return (Visibility)GetValue(HeaderControlsVisibilityProperty); }
            set { SetValue(HeaderControlsVisibilityProperty, value); }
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

        public bool IsToggleSwitchEnabledForPlugin
        {
            get
            {
                return (bool)GetValue(IsToggleSwitchEnabledForPluginProperty);
            }
            set
            {
                // A plain SetValue call with no event, which differs from PluginToggleButton's
                // setter.
                SetValue(IsToggleSwitchEnabledForPluginProperty, value);
            }
        }

        public object FeatureContent
        {
            get
            {
                return GetValue(FeatureContentProperty);
            }
            set
            {
                SetValue(FeatureContentProperty, value);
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

        private void CardToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Raised on every click and carries no value. Handlers must read
            // IsToggleSwitchEnabledForPlugin from the control themselves.
            RaiseEvent(new RoutedEventArgs(OnEnableDisableButtonCheckedEvent));
        }

        private void OnCheckBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Space flip the state; every other key is ignored.
            if (e.Key != Key.Return && e.Key != Key.Space)
            {
                return;
            }

            // Flips the value through the setter, which raises no routed event.
            IsToggleSwitchEnabledForPlugin = !IsToggleSwitchEnabledForPlugin;
        }
    }
}
