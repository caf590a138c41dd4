using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Torritix.UUE.UICommon.UserControls;

/// <summary>
/// A toggle button to display in a specific icon
/// </summary>
public class ToggleIconButton : ToggleButton
{
  /// <summary>
  /// This dependency property store the geometry for the icon
  /// </summary>
  public static readonly DependencyProperty GlyphProperty;

  /// <summary>
  /// Init statics field
  /// </summary>
  static ToggleIconButton()
  {
    // A new Glyph can change the icon's size, so it triggers a new measure, arrange and render.
    GlyphProperty =
      DependencyProperty.Register(
        "Glyph",
        typeof(Geometry),
        typeof(ToggleIconButton),
        new FrameworkPropertyMetadata(
          null,
          FrameworkPropertyMetadataOptions.AffectsMeasure
          | FrameworkPropertyMetadataOptions.AffectsArrange
          | FrameworkPropertyMetadataOptions.AffectsRender
        )
      );
    // Lets the theme style keyed to ToggleIconButton apply; without it, the control takes
    // ToggleButton's default style.
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
      typeof(ToggleIconButton),
      new FrameworkPropertyMetadata(typeof(ToggleIconButton))
    );
  }

  /// <summary>
  /// Glyph is geometry for the icon
  /// </summary>
  public Geometry Glyph
  {
    get => (Geometry)GetValue(GlyphProperty);
    set => SetValue(GlyphProperty, value);
  }
}
