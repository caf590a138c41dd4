using Torritix.Client.Framework.UX.WPF.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// Interaction logic for ToggleButtonSetting.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ToggleButtonSetting : UserControl
    {
        /// <summary>
        /// The Title Property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ToggleButtonSetting));

        /// <summary>
        /// The Description Property.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ToggleButtonSetting), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The Description Margin Property.
        /// </summary>
        public static readonly DependencyProperty DescriptionMarginProperty = DependencyProperty.Register("DescriptionMargin", typeof(string), typeof(ToggleButtonSetting));

        /// <summary>
        /// The Description Collapsed Property.
        /// </summary>
        public static readonly DependencyProperty DescriptionCollapsedProperty = DependencyProperty.Register("DescriptionCollapsed", typeof(bool), typeof(ToggleButtonSetting));

        /// <summary>
        /// The Description TextEnabled Property.
        /// </summary>
        public static readonly DependencyProperty DescriptionTextEnabledProperty = DependencyProperty.Register("DescriptionTextEnable", typeof(bool), typeof(ToggleButtonSetting), new PropertyMetadata(true));

        // Using a DependencyProperty as the backing store for Locked.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LockedProperty =
            DependencyProperty.Register("Locked", typeof(bool), typeof(ToggleButtonSetting));


        /// <summary>
        /// The ToggleOn Property.
        /// </summary>
        public static readonly DependencyProperty ToggleOnProperty = DependencyProperty.Register("ToggleOn", typeof(bool), typeof(ToggleButtonSetting));

        /// <summary>
        /// The ToggleOnText Property.
        /// </summary>
        public static readonly DependencyProperty ToggleOnTextProperty = DependencyProperty.Register("ToggleOnText", typeof(string), typeof(ToggleButtonSetting));

        /// <summary>
        /// The ToggleIsEnabled Property.
        /// </summary>
        public static readonly DependencyProperty ToggleIsEnabledProperty = DependencyProperty.Register("ToggleIsEnabled", typeof(bool), typeof(ToggleButtonSetting), new PropertyMetadata(true));

        /// <summary>
        /// The AutomationPropertiesName Property.
        /// </summary>
        public static readonly DependencyProperty AutomationPropertiesNameProperty = DependencyProperty.Register("AutomationPropertiesName", typeof(string), typeof(ToggleButtonSetting));

        /// <summary>
        /// The AutomationPropertiesId Property.
        /// </summary>
        public static readonly DependencyProperty AutomationPropertiesIdProperty = DependencyProperty.Register("AutomationPropertiesId", typeof(string), typeof(ToggleButtonSetting));

        /// <summary>
        /// The HeaderTagPropertiesId Property.
        /// </summary>
        public static readonly DependencyProperty HeaderTagPropertiesIdProperty = DependencyProperty.Register("HeaderTag", typeof(object), typeof(ToggleButtonSetting));

        /// <summary>
        /// The ToggleClickEvent Property.
        /// </summary>
        public static readonly RoutedEvent ToggleClickEvent = EventManager.RegisterRoutedEvent("ToggleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleButtonSetting));

        /// <summary>
        /// Gets Title Property.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets Description Property.
        /// </summary>
        public string Description
        {
            // Defaults to an empty string, while Title defaults to null.
            get { return (string)this.GetValue(DescriptionProperty); }
            set { this.SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Gets or sets Description Margin Property.
        /// </summary>
        public string DescriptionMargin
        {
            // Held as text, not a Thickness. "0,-4px,0,0" in Thickness text form means left 0, top
            // -4 pixels, right 0 and bottom 0.
            get { return (string)this.GetValue(DescriptionMarginProperty); }
            set { this.SetValue(DescriptionMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets Description Collapsed Property.
        /// </summary>
        public bool DescriptionCollapsed
        {
            get { return (bool)this.GetValue(DescriptionCollapsedProperty); }
            set { this.SetValue(DescriptionCollapsedProperty, value); }
        }

        /// <summary>
        /// Gets or sets ToggleOn Property.
        /// </summary>
        public bool ToggleOn
        {
            get { return (bool)this.GetValue(ToggleOnProperty); }
            set { this.SetValue(ToggleOnProperty, value); }
        }

        /// <summary>
        /// Gets or sets ToggleOnText Property.
        /// </summary>
        public string ToggleOnText
        {
            get { return (string)this.GetValue(ToggleOnTextProperty); }
            set { this.SetValue(ToggleOnTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets ToggleIsEnabled Property.
        /// </summary>
        public bool ToggleIsEnabled
        {
            get { return (bool)this.GetValue(ToggleIsEnabledProperty); }
            set { this.SetValue(ToggleIsEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets AutomationPropertiesName Property.
        /// </summary>
        public string AutomationPropertiesName
        {
            get { return (string)this.GetValue(AutomationPropertiesNameProperty); }
            set { this.SetValue(AutomationPropertiesNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets AutomationPropertiesId Property.
        /// </summary>
        public string AutomationPropertiesId
        {
            get { return (string)this.GetValue(AutomationPropertiesIdProperty); }
            set { this.SetValue(AutomationPropertiesIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets HeaderTagPropertiesId Property.
        /// </summary>
        public object HeaderTag
        {
            // Registered as "HeaderTag", so XAML bindings and styles use that name, not the field
            // name.
            get { return this.GetValue(HeaderTagPropertiesIdProperty); }
            set { this.SetValue(HeaderTagPropertiesIdProperty, value); }
        }

        /// <summary>
        /// Occurs whenever the Toggle button is clicked.
        /// </summary>
        public event RoutedEventHandler ToggleClick
        {
            add { this.AddHandler(ToggleClickEvent, value); }
            remove { this.RemoveHandler(ToggleClickEvent, value); }
        }

        public bool Locked
        {
            get { return (bool)GetValue(LockedProperty); }
            set { SetValue(LockedProperty, value); }
        }

        /// <summary>
        /// Gets or sets Description text enable Property.
        /// </summary>
        public bool DescriptionTextEnable
        {
            // Registered as "DescriptionTextEnable" to match this property's name; defaults to
            // true.
            get { return (bool)this.GetValue(DescriptionTextEnabledProperty); }
            set { this.SetValue(DescriptionTextEnabledProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleButtonSetting"/> class.
        /// </summary>
        public ToggleButtonSetting()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Template parts are looked up only here. A later change to DescriptionCollapsed is not
        /// applied, and a missing part is skipped without error.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Overwrites any DescriptionMargin set by the caller each time the template is
            // applied.
            DescriptionMargin = "0,-4px,0,0";
            base.OnApplyTemplate();
            var temp = GetTemplateChild("ToggleButton");
            // If the part named "ToggleButton" is missing or isn't a UXToggleSwitch, the cast yields
            // null and ToggleClick is never raised.
            var toggleButton = temp as UXToggleSwitch;
            if (toggleButton != null)
            {
                // Subscribes at once if already loaded, otherwise waits for Loaded, so the handler
                // is attached while the control is in the tree.
                if (IsLoaded)
                    toggleButton.Click += ToggleButton_Click;
                else
                    Loaded += (s, e) => toggleButton.Click += ToggleButton_Click;
                // Detaching on Unloaded stops a removed row from raising ToggleClick.
                Unloaded += (s, e) => toggleButton.Click -= ToggleButton_Click;
            }


            if (DescriptionCollapsed)
            {
                var txtDesc = GetTemplateChild("DescriptionTextBlock") as TextBlock;
                if (txtDesc != null)
                {
                    // Hidden alone still reserves layout space, so margin and height are zeroed as
                    // well to close the gap.
                    txtDesc.Margin = new Thickness(0, 0, 0, 0);
                    txtDesc.Height = 0;
                    txtDesc.Visibility = Visibility.Hidden;
                }
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The event bubbles from this control, so handlers see the setting row as Source, not
            // the inner switch.
            RaiseEvent(new RoutedEventArgs(ToggleClickEvent));
        }
    }
}
