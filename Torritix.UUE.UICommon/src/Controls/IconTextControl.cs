using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// A text with an icon before it: TextContent is what it shows, ImageSource the icon, IconStyle/TextStyle the
    /// names of the styles its template applies.
    /// </summary>
    public class IconTextControl : ContentControl
    {
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register(
            "TextContent", typeof(object), typeof(IconTextControl), new PropertyMetadata(null, (d, e) => ((IconTextControl)d).Content = e.NewValue));

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(object), typeof(IconTextControl), new PropertyMetadata(null));

        public static readonly DependencyProperty IconStyleProperty = DependencyProperty.Register(
            "IconStyle", typeof(string), typeof(IconTextControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register(
            "TextStyle", typeof(string), typeof(IconTextControl), new PropertyMetadata(null));

        public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(
            "AutomationId", typeof(string), typeof(IconTextControl), new PropertyMetadata(null, (d, e) => AutomationProperties.SetAutomationId(d, (string)e.NewValue)));

        public object TextContent { get => GetValue(TextContentProperty); set => SetValue(TextContentProperty, value); }

        public object ImageSource { get => GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

        public string IconStyle { get => (string)GetValue(IconStyleProperty); set => SetValue(IconStyleProperty, value); }

        public string TextStyle { get => (string)GetValue(TextStyleProperty); set => SetValue(TextStyleProperty, value); }

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
    }
}
