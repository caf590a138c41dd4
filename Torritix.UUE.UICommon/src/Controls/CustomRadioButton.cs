using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// A radio button with short and long descriptions for its template; AccessibleText is its automation name.
    /// </summary>
    public class CustomRadioButton : RadioButton
    {
        public static readonly DependencyProperty AccessibleTextProperty = DependencyProperty.Register(
            "AccessibleText", typeof(string), typeof(CustomRadioButton), new PropertyMetadata(null, (d, e) => AutomationProperties.SetName(d, (string)e.NewValue)));

        public static readonly DependencyProperty CustomShortDescriptionProperty = DependencyProperty.Register(
            "CustomShortDescription", typeof(string), typeof(CustomRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty CustomSelectedShortDescriptionProperty = DependencyProperty.Register(
            "CustomSelectedShortDescription", typeof(string), typeof(CustomRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty CustomLongDescriptionProperty = DependencyProperty.Register(
            "CustomLongDescription", typeof(string), typeof(CustomRadioButton), new PropertyMetadata(null));

        public string AccessibleText { get => (string)GetValue(AccessibleTextProperty); set => SetValue(AccessibleTextProperty, value); }

        public string CustomShortDescription { get => (string)GetValue(CustomShortDescriptionProperty); set => SetValue(CustomShortDescriptionProperty, value); }

        public string CustomSelectedShortDescription { get => (string)GetValue(CustomSelectedShortDescriptionProperty); set => SetValue(CustomSelectedShortDescriptionProperty, value); }

        public string CustomLongDescription { get => (string)GetValue(CustomLongDescriptionProperty); set => SetValue(CustomLongDescriptionProperty, value); }
    }
}
