using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;

namespace Torritix.UUE.UICommon.Controls
{
    /// <summary>
    /// The icon size properties default to 0 here, not NaN as on RoundedButton. An icon bound to
    /// them stays zero-sized until they are set.
    /// </summary>
    public class ToggleIconButton : ToggleButton
    {
        /// <summary>
        ///     Gets or sets a value that specifies the visibility of the title.
        /// </summary>
        public static readonly DependencyProperty TitleVisibilityProperty = DependencyProperty.Register(
        "TitleVisibility", typeof(Visibility), typeof(ToggleIconButton), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        ///     Gets or sets a value that specifies the title of the icon.
        /// </summary>
        public static readonly DependencyProperty ToolTipTitleProperty = DependencyProperty.Register(
        "ToolTipTitle", typeof(string), typeof(ToggleIconButton), new PropertyMetadata(""));

        /// <summary>
        ///     Gets or sets a value that specifies the horizontal offset of the tool tip.
        /// </summary>
        public static readonly DependencyProperty ToolTipForizontalOffsetProperty = DependencyProperty.Register(
        "ToolTipHorizontalOffset", typeof(double), typeof(ToggleIconButton), new PropertyMetadata(default(double)));
        /// <summary>
        ///     Gets or sets a value that specifies the geometry of the icon.
        /// </summary>
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        "Glyph", typeof(Geometry), typeof(ToggleIconButton), new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        ///     Gets or sets a value that specifies the thickness of the icon stroke.
        /// </summary>
        public static readonly DependencyProperty IconStrokeThicknessProperty = DependencyProperty.Register(
        "IconStrokeThickness", typeof(double), typeof(ToggleIconButton), new PropertyMetadata(default(double)));

        /// <summary>
        ///     Gets or sets a Width specify of the icon.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(
        "IconWidth", typeof(double), typeof(ToggleIconButton), new PropertyMetadata(default(double)));

        /// <summary>
        ///     Gets or sets a height specify of the icon.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(
        "IconHeight", typeof(double), typeof(ToggleIconButton), new PropertyMetadata(default(double)));
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register(
        "Type", typeof(ToggleIconButtonType), typeof(ToggleIconButton), new PropertyMetadata(ToggleIconButtonType.Default));

        /// <summary>
        /// Empty: with no DefaultStyleKey override, this control takes the ToggleButton style
        /// unless a style is supplied.
        /// </summary>
        static ToggleIconButton()
        {
        }

        public Visibility TitleVisibility
        {
            get { return (Visibility)GetValue(TitleVisibilityProperty); }
            set { SetValue(TitleVisibilityProperty, value); }
        }

        public string ToolTipTitle
        {
            get { return (string)GetValue(ToolTipTitleProperty); }
            set { SetValue(ToolTipTitleProperty, value); }
        }
        public double ToolTipHorizontalOffset
        {
            // The field name differs from the registered name "ToolTipHorizontalOffset"; bindings
            // and styles use the registered name.
            get { return (double)GetValue(ToolTipForizontalOffsetProperty); }
            set { SetValue(ToolTipForizontalOffsetProperty, value); }
        }
        public Geometry Glyph
        {
            get { return (Geometry)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }

        /// <summary>
        /// Read from ResourceManager on every get. As a plain property with no change notification,
        /// bindings don't update when the theme changes.
        /// </summary>
        public ColorThemeType? CurrentTheme
        {
            get
            {
                return ResourceManager.CurrentlyInstalledColorUIThemeType;
            }
        }

        public double IconStrokeThickness
        {
            get { return (double)GetValue(IconStrokeThicknessProperty); }
            set { SetValue(IconStrokeThicknessProperty, value); }
        }

        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        public ToggleIconButtonType Type
        {
            get { return (ToggleIconButtonType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
    }
}
