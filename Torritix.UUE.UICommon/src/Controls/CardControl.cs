using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// A card showing one value (CardText) in its colour (ValueColorBrush), with an optional toggle icon
    /// (Toggle_iconGlyph) placed by its paddings.
    /// </summary>
    public class CardControl : ContentControl
    {
        public static readonly DependencyProperty CardTextProperty = DependencyProperty.Register(
            "CardText", typeof(object), typeof(CardControl), new PropertyMetadata(null, (d, e) => ((CardControl)d).Content = e.NewValue));

        public static readonly DependencyProperty ValueColorBrushProperty = DependencyProperty.Register(
            "ValueColorBrush", typeof(object), typeof(CardControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowToggleIconProperty = DependencyProperty.Register(
            "ShowToggleIcon", typeof(bool), typeof(CardControl), new PropertyMetadata(false));

        public static readonly DependencyProperty Toggle_iconGlyphProperty = DependencyProperty.Register(
            "Toggle_iconGlyph", typeof(object), typeof(CardControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ToggleIcon_PaddingRightProperty = DependencyProperty.Register(
            "ToggleIcon_PaddingRight", typeof(double), typeof(CardControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty ToggleIcon_PaddingBottomProperty = DependencyProperty.Register(
            "ToggleIcon_PaddingBottom", typeof(double), typeof(CardControl), new PropertyMetadata(0d));

        public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(
            "AutomationId", typeof(string), typeof(CardControl), new PropertyMetadata(null, (d, e) => AutomationProperties.SetAutomationId(d, (string)e.NewValue)));

        public object CardText { get => GetValue(CardTextProperty); set => SetValue(CardTextProperty, value); }

        public object ValueColorBrush { get => GetValue(ValueColorBrushProperty); set => SetValue(ValueColorBrushProperty, value); }

        public bool ShowToggleIcon { get => (bool)GetValue(ShowToggleIconProperty); set => SetValue(ShowToggleIconProperty, value); }

        public object Toggle_iconGlyph { get => GetValue(Toggle_iconGlyphProperty); set => SetValue(Toggle_iconGlyphProperty, value); }

        public double ToggleIcon_PaddingRight { get => (double)GetValue(ToggleIcon_PaddingRightProperty); set => SetValue(ToggleIcon_PaddingRightProperty, value); }

        public double ToggleIcon_PaddingBottom { get => (double)GetValue(ToggleIcon_PaddingBottomProperty); set => SetValue(ToggleIcon_PaddingBottomProperty, value); }

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
    }
}
