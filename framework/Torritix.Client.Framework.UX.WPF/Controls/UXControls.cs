using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Torritix.Client.Framework.UX.WPF.Controls
{
    /// <summary>
    /// The console's content host (a themed <see cref="ContentControl"/>).
    /// </summary>
    public class UXContentControl : ContentControl
    {
    }

    /// <summary>
    /// The console's text block.
    /// </summary>
    public class UXTextBlock : TextBlock
    {
    }

    /// <summary>
    /// The console's tool tip.
    /// </summary>
    public class UXToolTip : ToolTip
    {
    }

    /// <summary>
    /// The console's rich text box.
    /// </summary>
    public class UXRichTextBox : RichTextBox
    {
    }

    /// <summary>
    /// The console's button.
    /// </summary>
    public class UXButton : Button
    {
    }

    /// <summary>
    /// The console's check box.
    /// </summary>
    public class UXCheckBox : CheckBox
    {
    }

    /// <summary>
    /// The console's on/off switch.
    /// </summary>
    public class UXToggleSwitch : ToggleButton
    {
    }

    /// <summary>
    /// The console's slider.
    /// </summary>
    public class UXSlider : Slider
    {
    }

    /// <summary>
    /// A slider that picks a range (its selection start and end).
    /// </summary>
    public class UXDoubleSlider : Slider
    {
        public UXDoubleSlider()
        {
            IsSelectionRangeEnabled = true;
        }

        /// <summary>The range's start and end (shown as the slider's selection).</summary>
        public static readonly System.Windows.DependencyProperty LowerValueProperty = System.Windows.DependencyProperty.Register(
            "LowerValue", typeof(double), typeof(UXDoubleSlider), new System.Windows.FrameworkPropertyMetadata(0d, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Slider)d).SelectionStart = (double)e.NewValue));

        public static readonly System.Windows.DependencyProperty UpperValueProperty = System.Windows.DependencyProperty.Register(
            "UpperValue", typeof(double), typeof(UXDoubleSlider), new System.Windows.FrameworkPropertyMetadata(0d, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Slider)d).SelectionEnd = (double)e.NewValue));

        public double LowerValue { get => (double)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }

        public double UpperValue { get => (double)GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }

        /// <summary>The tick spacing (the slider's TickFrequency).</summary>
        public double TicksFrequency { get => TickFrequency; set => TickFrequency = value; }

        /// <summary>Whether the thumb shows its value while dragged.</summary>
        public bool IsEnableAutoToolTip
        {
            get => AutoToolTipPlacement != System.Windows.Controls.Primitives.AutoToolTipPlacement.None;
            set => AutoToolTipPlacement = value ? System.Windows.Controls.Primitives.AutoToolTipPlacement.TopLeft : System.Windows.Controls.Primitives.AutoToolTipPlacement.None;
        }
    }

    /// <summary>
    /// The header toggle of an expander, whose hit area spans the whole header row.
    /// </summary>
    public class ExtendedHitAreaToggleButton : ToggleButton
    {
    }

    /// <summary>
    /// The console's scroll viewer.
    /// </summary>
    public class UXScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Whether the content fades out at the scrolled edges (on unless a derived viewer turns it off).
        /// </summary>
        public static readonly System.Windows.DependencyProperty UseFadingScrollingProperty =
            System.Windows.DependencyProperty.Register("UseFadingScrolling", typeof(bool), typeof(UXScrollViewer), new System.Windows.FrameworkPropertyMetadata(true));

        public bool UseFadingScrolling
        {
            get => (bool)GetValue(UseFadingScrollingProperty);
            set => SetValue(UseFadingScrollingProperty, value);
        }
    }

    /// <summary>
    /// The console's combo box.
    /// </summary>
    public class UXComboBox : ComboBox
    {
    }

    /// <summary>
    /// The console's border.
    /// </summary>
    public class UXBorder : Border
    {
    }

    /// <summary>
    /// The console's progress bar.
    /// </summary>
    public class UXProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// The console window's header bar, with a custom content area on its right and close/minimize buttons that pages can hide.
    /// </summary>
    public class UXMasthead : ContentControl
    {
        public bool CustomContentAreaRightVisible { get; set; } = true;

        public bool CloseButtonVisible { get; set; } = true;

        public bool MinimizeButtonVisible { get; set; } = true;
    }

    /// <summary>
    /// Where a <see cref="UXFlyout"/> opens against its placement target.
    /// </summary>
    public enum PlacementArea
    {
        Bottom,
        Top,
        Left,
        Right,
        Center,
        CenterRight,
        CenterLeft
    }

    /// <summary>
    /// A flyout (popup) placed against a target element.
    /// </summary>
    public class UXFlyout : Popup
    {
        private PlacementArea _placement;

        public new PlacementArea Placement
        {
            get => _placement;
            set
            {
                _placement = value;
                base.Placement = value switch
                {
                    PlacementArea.Top => PlacementMode.Top,
                    PlacementArea.Left => PlacementMode.Left,
                    PlacementArea.Right => PlacementMode.Right,
                    PlacementArea.Bottom => PlacementMode.Bottom,
                    _ => PlacementMode.Center
                };
            }
        }

        /// <summary>
        /// Closes the flyout when it loses focus.
        /// </summary>
        public bool AutoClose
        {
            get => !StaysOpen;
            set => StaysOpen = !value;
        }
    }

    /// <summary>
    /// The look of a UX button: a toggle button not yet chosen, or the chosen one.
    /// </summary>
    public enum UXButtonType
    {
        primary,
        secondary,
        togglebutton,
        selected
    }
}
