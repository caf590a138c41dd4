/*
 * A card-style user control that exposes its title, description, header, body, alert and info tip
 * content, their visibilities and enabled states, a toggle switch and an expander as dependency
 * properties. The constructor assigns local values after InitializeComponent, so they override
 * style setters but not attributes a parent sets on the instance. Toggle changes are announced
 * through the bubbling OnToggleButtonChecked routed event, raised both by the IsToggleOn setter
 * and by the toggle button's click handler. The expander's Loaded and Expanded handlers reach into
 * the expander template to adjust the header button's padding, minimum height and UI Automation
 * ids.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Torritix.UUE.UICommon.UserControls
{
    /// <summary>
    /// Interaction logic for CardControlNew.xaml
    /// </summary>
    public partial class CardControlNew : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the type default false applies until the constructor
        /// sets it to true.
        /// </summary>
        public static readonly DependencyProperty IsToggleOnProperty =
            DependencyProperty.Register("IsToggleOn", typeof(Boolean), typeof(CardControlNew));
        public static readonly DependencyProperty CardTitleProperty =
            DependencyProperty.Register("CardTitle", typeof(String), typeof(CardControlNew));

        public static readonly DependencyProperty CardDescriptionProperty =
            DependencyProperty.Register("CardDescription", typeof(String), typeof(CardControlNew));

        /// <summary>
        /// No default metadata, so it reads Visibility.Visible, the enum's default value, and the
        /// constructor leaves it there.
        /// </summary>
        public static readonly DependencyProperty CardDescriptionVisibilityProperty =
            DependencyProperty.Register("CardDescriptionVisibility", typeof(Visibility), typeof(CardControlNew));

        public static readonly DependencyProperty ToggleButtonVisibilityProperty =
            DependencyProperty.Register("ToggleButtonVisibility", typeof(Visibility), typeof(CardControlNew));

        /// <summary>
        /// Bubbles, so any ancestor can listen; it carries a plain RoutedEventArgs with no toggle
        /// value, so listeners read IsToggleOn from the source.
        /// </summary>
        public static readonly RoutedEvent OnToggleButtonCheckedEvent =
            EventManager.RegisterRoutedEvent("OnToggleButtonChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CardControlNew));

        public static readonly DependencyProperty CardHeaderContentProperty =
            DependencyProperty.Register("CardHeaderContent", typeof(Object), typeof(CardControlNew));

        public static readonly DependencyProperty CardHeaderVisibilityProperty =
            DependencyProperty.Register("CardHeaderVisibility", typeof(Visibility), typeof(CardControlNew));

        public static readonly DependencyProperty CardContentProperty =
            DependencyProperty.Register("CardContent", typeof(Object), typeof(CardControlNew));

        public static readonly DependencyProperty CardContentVisibilityProperty =
            DependencyProperty.Register("CardContentVisibility", typeof(Visibility), typeof(CardControlNew));

        public static readonly DependencyProperty IsToggleEnabledProperty =
            DependencyProperty.Register("IsToggleEnabled", typeof(bool), typeof(CardControlNew));

        public static readonly RoutedEvent IsToggleEnabledChangedEvent =
            EventManager.RegisterRoutedEvent("IsToggleEnabledChanged", RoutingStrategy.Bubble, typeof(DependencyPropertyChangedEventHandler), typeof(CardControlNew));

        public static readonly DependencyProperty ToggleLockedProperty =
            DependencyProperty.Register("ToggleLocked", typeof(bool), typeof(CardControlNew));

        public static readonly RoutedEvent ToggleLockedChangedEvent =
            EventManager.RegisterRoutedEvent("ToggleLockedChanged", RoutingStrategy.Bubble, typeof(DependencyPropertyChangedEventHandler), typeof(CardControlNew));

        /// <summary>
        /// Registered as Object while the IsLocked wrapper casts to bool; the getter reads the
        /// default null as false.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
          DependencyProperty.Register("IsLocked", typeof(Object), typeof(CardControlNew));

        public static readonly DependencyProperty AutomationPropertiesNameProperty =
            DependencyProperty.Register("AutomationPropertiesName", typeof(String), typeof(CardControlNew));

        public static readonly DependencyProperty AutomationPropertiesIdProperty =
            DependencyProperty.Register("AutomationPropertiesId", typeof(String), typeof(CardControlNew));

        /// <summary>
        /// The arrow's automation id is built from this value in UpdateExpanderHeaderLayout.
        /// </summary>
        public static readonly DependencyProperty ExpanderArrowAutomationIdProperty =
            DependencyProperty.Register("ExpanderArrowAutomationId", typeof(string), typeof(CardControlNew), new PropertyMetadata(""));

        public static readonly DependencyProperty AlertContentProperty =
            DependencyProperty.Register("AlertContent", typeof(Object), typeof(CardControlNew), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleFocusableProperty =
            DependencyProperty.Register("TitleFocusable", typeof(bool), typeof(CardControlNew), new PropertyMetadata(false));

        public static readonly DependencyProperty CardInfoTipVisibilityProperty =
            DependencyProperty.Register("CardInfoTipVisibility", typeof(Visibility), typeof(CardControlNew));

        public static readonly DependencyProperty CardInfoTipContentProperty =
            DependencyProperty.Register("CardInfoTipContent", typeof(Object), typeof(CardControlNew));

        /// <summary>
        /// Starts as CardControlStyle.Default through its FrameworkPropertyMetadata.
        /// </summary>
        public static readonly DependencyProperty CardStyleProperty =
            DependencyProperty.Register("CardStyle", typeof(CardControlStyle), typeof(CardControlNew), new FrameworkPropertyMetadata(CardControlStyle.Default));


        /// <summary>
        /// Unlike the other bool properties here, this one starts as true.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CardControlNew), new PropertyMetadata(true));

        public static readonly DependencyProperty IsToggleSwitchToolTipEnabledProperty =
            DependencyProperty.Register("IsToggleSwitchToolTipEnabled", typeof(Boolean), typeof(CardControlNew));

        public static readonly DependencyProperty IsCardContentEnabledProperty =
            DependencyProperty.Register("IsCardContentEnabled", typeof(Boolean), typeof(CardControlNew));

        public static readonly DependencyProperty IsCardHeaderEnabledProperty =
            DependencyProperty.Register("IsCardHeaderEnabled", typeof(Boolean), typeof(CardControlNew));

        public static readonly DependencyProperty ToggleSwitchTooltipContentProperty =
            DependencyProperty.Register("ToggleSwitchTooltipContent", typeof(String), typeof(CardControlNew));
        /// <summary>
        /// Local values set here take precedence over style setters, while XAML attributes on the
        /// instance are applied after the constructor returns, so they still win.
        /// CardInfoTipVisibility is set to Collapsed because its registered default would be
        /// Visible.
        /// </summary>
        public CardControlNew()
        {
            InitializeComponent();
            // Goes through the wrapper, so OnToggleButtonChecked fires once here, before a
            // parent's XAML can attach handlers to this instance.
            IsToggleOn = true;
            CardContentVisibility = Visibility.Visible;
            ToggleButtonVisibility = Visibility.Visible;
            CardHeaderVisibility = Visibility.Visible;
            CardInfoTipVisibility = Visibility.Collapsed;
            IsToggleSwitchToolTipEnabled = false;
            IsCardContentEnabled = true;
            IsCardHeaderEnabled = true;
        }
        /// <summary>
        /// The setter raises OnToggleButtonChecked on every assignment through this wrapper, even
        /// when the value does not change. Bindings, styles and animations write the dependency
        /// property directly and bypass the wrapper, so they do not raise the event.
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
        public string CardTitle
        {
            get
            {
                return (string)GetValue(CardTitleProperty);
            }
            set
            {
                SetValue(CardTitleProperty, value);
            }
        }

        public string CardDescription
        {
            get
            {
                return (string)GetValue(CardDescriptionProperty);
            }
            set
            {
                SetValue(CardDescriptionProperty, value);
            }
        }
        public Visibility CardDescriptionVisibility
        {
            get
            {
                return (Visibility)GetValue(CardDescriptionVisibilityProperty);
            }
            set
            {
                SetValue(CardDescriptionVisibilityProperty, value);
            }
        }

        public Visibility ToggleButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ToggleButtonVisibilityProperty);
            }
            set
            {
                SetValue(ToggleButtonVisibilityProperty, value);
            }
        }
        /// <summary>
        /// Maps += and -= onto AddHandler and RemoveHandler, so XAML handler attributes and code
        /// subscriptions join the same routed event.
        /// </summary>
        public event RoutedEventHandler OnToggleButtonChecked
        {
            add { AddHandler(OnToggleButtonCheckedEvent, value); }
            remove { RemoveHandler(OnToggleButtonCheckedEvent, value); }
        }

        public object CardHeaderContent
        {
            get
            {
                return GetValue(CardHeaderContentProperty);
            }
            set
            {
                SetValue(CardHeaderContentProperty, value);
            }
        }

        public Visibility CardHeaderVisibility
        {
            get
            {
                return (Visibility)GetValue(CardHeaderVisibilityProperty);
            }
            set
            {
                SetValue(CardHeaderVisibilityProperty, value);
            }
        }
        public object CardContent
        {
            get
            {
                return GetValue(CardContentProperty);
            }
            set
            {
                SetValue(CardContentProperty, value);
            }
        }

        public Visibility CardContentVisibility
        {
            get
            {
                return (Visibility)GetValue(CardContentVisibilityProperty);
            }
            set
            {
                SetValue(CardContentVisibilityProperty, value);
            }
        }
        public bool IsToggleEnabled
        {
            get
            {
                return (bool)GetValue(IsToggleEnabledProperty);
            }
            set
            {
                SetValue(IsToggleEnabledProperty, value);
            }
        }

        public event RoutedEventHandler IsToggleEnabledChanged
        {
            add { AddHandler(IsToggleEnabledChangedEvent, value); }
            remove { RemoveHandler(IsToggleEnabledChangedEvent, value); }
        }

        public bool ToggleLocked
        {
            get
            {
                return (bool)GetValue(ToggleLockedProperty);
            }
            set
            {
                SetValue(ToggleLockedProperty, value);
            }
        }

        public event RoutedEventHandler ToggleLockedChanged
        {
            add { AddHandler(ToggleLockedChangedEvent, value); }
            remove { RemoveHandler(ToggleLockedChangedEvent, value); }
        }

        /// <summary>
        /// Returns false while the stored value is null, and throws an InvalidCastException for
        /// anything other than a bool, because IsLockedProperty is typed as Object.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return (bool?)GetValue(IsLockedProperty) ?? false;
            }
            set
            {
                SetValue(IsLockedProperty, value);
            }
        }

        public string AutomationPropertiesName
        {
            get
            {
                return (string)GetValue(AutomationPropertiesNameProperty);
            }
            set
            {
                SetValue(AutomationPropertiesNameProperty, value);
            }
        }

        /// <summary>
        /// Also the prefix of the expander header's automation id, built in
        /// UpdateExpanderHeaderLayout.
        /// </summary>
        public string AutomationPropertiesId
        {
            get
            {
                return (string)GetValue(AutomationPropertiesIdProperty);
            }
            set
            {
                SetValue(AutomationPropertiesIdProperty, value);
            }
        }

        public string ExpanderArrowAutomationId
        {
            get
            {
                return (string)GetValue(ExpanderArrowAutomationIdProperty);
            }
            set
            {
                SetValue(ExpanderArrowAutomationIdProperty, value);
            }
        }
        public object AlertContent
        {
            get
            {
                return GetValue(AlertContentProperty);
            }
            set
            {
                SetValue(AlertContentProperty, value);
            }
        }

        public bool TitleFocusable
        {
            get
            {
                return (bool)GetValue(TitleFocusableProperty);
            }
            set
            {
                SetValue(TitleFocusableProperty, value);
            }
        }

        public Visibility CardInfoTipVisibility
        {
            get
            {
                return (Visibility)GetValue(CardInfoTipVisibilityProperty);
            }
            set
            {
                SetValue(CardInfoTipVisibilityProperty, value);
            }
        }

        public object CardInfoTipContent
        {
            get
            {
                return GetValue(CardInfoTipContentProperty);
            }
            set
            {
                SetValue(CardInfoTipContentProperty, value);
            }
        }

        public CardControlStyle CardStyle
        {
            get
            {
                return (CardControlStyle)GetValue(CardStyleProperty);
            }
            set
            {
                SetValue(CardStyleProperty, value);
            }
        }

        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }
            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }
        public Boolean IsToggleSwitchToolTipEnabled
        {
            get
            {
                return (bool)GetValue(IsToggleSwitchToolTipEnabledProperty);
            }
            set
            {
                SetValue(IsToggleSwitchToolTipEnabledProperty, value);
            }
        }
        public Boolean IsCardContentEnabled
        {
            get
            {
                return (bool)GetValue(IsCardContentEnabledProperty);
            }
            set
            {
                SetValue(IsCardContentEnabledProperty, value);
            }
        }
        public Boolean IsCardHeaderEnabled
        {
            get
            {
                return (bool)GetValue(IsCardHeaderEnabledProperty);
            }
            set
            {
                SetValue(IsCardHeaderEnabledProperty, value);
            }
        }
        public string ToggleSwitchTooltipContent
        {
            get
            {
                return (string)GetValue(ToggleSwitchTooltipContentProperty);
            }
            set
            {
                SetValue(ToggleSwitchTooltipContentProperty, value);
            }
        }
        /// <summary>
        /// Announces the click to listeners; unlike the key handler, it does not assign IsToggleOn
        /// here.
        /// </summary>
        private void CardToggleButton_Click(object sender, RoutedEventArgs e)
        {
           this.RaiseEvent(new RoutedEventArgs(OnToggleButtonCheckedEvent));
        }

        /// <summary>
        /// Lets the keyboard flip the toggle: Enter or Space inverts IsToggleOn, and the setter
        /// raises OnToggleButtonChecked. Other keys return at once, and e.Handled is left false, so
        /// the key event keeps routing to ancestors.
        /// </summary>
        private void OnToggle_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter && e.Key != Key.Space)
                return;
            IsToggleOn = !IsToggleOn;
        }

        /// <summary>
        /// By Loaded the expander's template is applied, which the FindName calls in
        /// UpdateExpanderHeaderLayout need.
        /// </summary>
        private void UXExpander_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateExpanderHeaderLayout(sender);
        }

        /// <summary>
        /// Runs again on each expand, so the arrow's automation id picks up the current IsExpanded
        /// value.
        /// </summary>
        private void UXExpander_Expanded(object sender, RoutedEventArgs e)
        {
            UpdateExpanderHeaderLayout(sender);
        }

        /// <summary>
        /// Does nothing unless the sender is an Expander whose template holds a part named header
        /// of type ExtendedHitAreaToggleButton; a missing or differently typed part is skipped
        /// without error.
        /// </summary>
        private void UpdateExpanderHeaderLayout(object sender)
        {
            if (sender is Expander expander && expander.Template.FindName("header", expander) is ExtendedHitAreaToggleButton headerToggleButton)
            {
                // Keeps the header's left and right padding and replaces top and bottom with 1 and
                // 0; with the 57-pixel minimum height this sets the header's vertical size.
                headerToggleButton.Padding = new Thickness(headerToggleButton.Padding.Left, 1, headerToggleButton.Padding.Right, 0);
                headerToggleButton.MinHeight = 57;
                // For example, AutomationPropertiesId "Card1" gives "Card1_Header"; a null id
                // concatenates as empty in C#, giving "_Header".
                headerToggleButton.SetValue(AutomationProperties.AutomationIdProperty, AutomationPropertiesId + "_Header");
                // Looks up the arrow Path in the header button's own template, not in the
                // expander's.
                if (headerToggleButton?.Template.FindName("arrow", headerToggleButton) is Path arrowPath)
                {
                    // A bool concatenates as "True" or "False", so an arrow id of "Arrow" on an
                    // expanded card becomes "Arrow_IsExpanded_True".
                    arrowPath.SetValue(AutomationProperties.AutomationIdProperty, ExpanderArrowAutomationId + "_IsExpanded_" + expander.IsExpanded);
                }
            }
        }
    }
}
