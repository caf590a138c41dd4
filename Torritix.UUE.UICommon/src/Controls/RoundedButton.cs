using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torritix.UUE.UICommon.Controls
{
    public class RoundedButton : Button
    {
        /// <summary>
        /// Changing Icon invalidates measure, arrange and render, so the button re-lays itself out
        /// when the new geometry has different bounds.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon),
            typeof(Geometry),
            typeof(RoundedButton),
            new FrameworkPropertyMetadata((Geometry)null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// NaN is WPF's auto size when bound to a Width or Height, so the icon sizes itself until a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(
            nameof(IconHeight),
            typeof(double),
            typeof(RoundedButton),
            new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(
            nameof(IconWidth),
            typeof(double),
            typeof(RoundedButton),
            new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty IconMarginProperty = DependencyProperty.Register(
            nameof(IconMargin),
            typeof(Thickness),
            typeof(RoundedButton),
            new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Needs a style keyed to RoundedButton in the theme resources, because the Button style no
        /// longer applies by default.
        /// </summary>
        static RoundedButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RoundedButton), new FrameworkPropertyMetadata(typeof(RoundedButton)));
        }

        /// <summary>
        /// Gets or sets the geometry used to draw the icon.
        /// </summary>
        /// <value>
        /// A <see cref="Geometry"/> that specifies the shape of the icon. The default value is null.
        /// </value>
        public Geometry Icon
        {
            get { return (Geometry)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets icon height.
        /// </summary>
        /// <value>
        /// A <see cref="double"/> that specifies icon height. The default value is double.NaN.
        /// </value>
        public double IconHeight
        {
            get { return (double)GetValue(IconHeightProperty); }
            set { SetValue(IconHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets icon width.
        /// </summary>
        /// <value>
        /// A <see cref="double"/> that specifies icon width. The default value is double.NaN.
        /// </value>
        public double IconWidth
        {
            get { return (double)GetValue(IconWidthProperty); }
            set { SetValue(IconWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets icon margin.
        /// </summary>
        /// <value>
        /// A <see cref="Thickness"/> that specifies icon margin. The default value is new Thickness().
        /// </value>
        public Thickness IconMargin
        {
            get { return (Thickness)GetValue(IconMarginProperty); }
            set { SetValue(IconMarginProperty, value); }
        }
    }
}
