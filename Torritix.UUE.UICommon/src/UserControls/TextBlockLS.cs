using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Torritix.UUE.UICommon.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Brushes = System.Windows.Media.Brushes;
using TextBlock = System.Windows.Controls.TextBlock;
using TextTrimming = System.Windows.TextTrimming;
using TextWrapping = System.Windows.TextWrapping;

namespace Torritix.UUE.UICommon.UserControls;

/// <summary>
/// TextBlockLS renders text like a TextBlock, the letter spacing is included.
/// </summary>
[ExcludeFromCodeCoverage]
[ContentProperty("Text")]
[Localizability(LocalizationCategory.Text)]
public class TextBlockLS : FrameworkElement
{
  /// <summary>
  /// The type face
  /// </summary>
  Typeface _typeface;

  /// <summary>
  /// Displayed lines
  /// </summary>
  List<string> _displayedLines;

  /// <summary>
  /// Inherits, like the other text properties, so a parent's TextElement.Background fills this
  /// element's whole area unless set here.
  /// </summary>
  public static readonly DependencyProperty BackgroundProperty =
    TextElement.BackgroundProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(
        null, FrameworkPropertyMetadataOptions.Inherits
      )
    );

  /// <summary>
  /// Foreground dependency property
  /// </summary>
  public static readonly DependencyProperty ForegroundProperty =
    TextElement.ForegroundProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(SystemColors.WindowTextBrush, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// FontFamily dependency property
  /// </summary>
  public static readonly DependencyProperty FontFamilyProperty =
    TextElement.FontFamilyProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// FontStyle dependency property
  /// </summary>
  public static readonly DependencyProperty FontStyleProperty =
    TextElement.FontStyleProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(SystemFonts.MessageFontStyle, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// FontWeight dependency property
  /// </summary>
  public static readonly DependencyProperty FontWeightProperty =
    TextElement.FontWeightProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(SystemFonts.MessageFontWeight, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// FontStretch dependency property
  /// </summary>
  public static readonly DependencyProperty FontStretchProperty =
    TextElement.FontStretchProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(FontStretches.Normal, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// FontSize dependency property
  /// </summary>
  public static readonly DependencyProperty FontSizeProperty =
    TextElement.FontSizeProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(SystemFonts.MessageFontSize, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// LineHeight dependency property
  /// </summary>
  public static readonly DependencyProperty LineHeightProperty =
    Block.LineHeightProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// LineStackingStrategy dependency property
  /// </summary>
  public static readonly DependencyProperty LineStackingStrategyProperty =
    Block.LineStackingStrategyProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(LineStackingStrategy.MaxHeight, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// TextAlignment dependency property
  /// </summary>
  public static readonly DependencyProperty TextAlignmentProperty =
    Block.TextAlignmentProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.Inherits)
    );

  /// <summary>
  /// TextTrimming dependency property
  /// </summary>
  public static readonly DependencyProperty TextTrimmingProperty =
    TextBlock.TextTrimmingProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(
        TextTrimming.None,
        FrameworkPropertyMetadataOptions.AffectsMeasure
        | FrameworkPropertyMetadataOptions.AffectsRender
      )
    );

  /// <summary>
  /// TextWrapping dependency property
  /// </summary>
  public static readonly DependencyProperty TextWrappingProperty =
    TextBlock.TextWrappingProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(
        TextWrapping.NoWrap,
        FrameworkPropertyMetadataOptions.AffectsMeasure
        | FrameworkPropertyMetadataOptions.AffectsRender
      )
    );

  /// <summary>
  /// Text dependency property
  /// </summary>
  public static readonly DependencyProperty TextProperty =
    TextBlock.TextProperty.AddOwner(
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(
        string.Empty,
        FrameworkPropertyMetadataOptions.AffectsMeasure
        | FrameworkPropertyMetadataOptions.AffectsRender
      )
    );

  /// <summary>
  /// LetterSpacing dependency property
  /// </summary>
  public static readonly DependencyProperty LetterSpacingProperty =
    DependencyProperty.Register(
      "LetterSpacing",
      typeof(double),
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(
        0d,
        FrameworkPropertyMetadataOptions.AffectsMeasure
        | FrameworkPropertyMetadataOptions.AffectsRender
      )
    );

  public static readonly DependencyProperty TextBlockTypeProperty =
    DependencyProperty.Register(
      "TextBlockType",
      typeof(TextBlockType),
      typeof(TextBlockLS),
      new FrameworkPropertyMetadata(TextBlockType.Header));

  public Brush Background
  {
    get => (Brush)GetValue(BackgroundProperty);
    set => SetValue(BackgroundProperty, value);
  }

  /// <summary>
  /// Gets or sets a brush used to paint text
  /// </summary>
  public Brush Foreground
  {
    get => (Brush)GetValue(ForegroundProperty);
    set => SetValue(ForegroundProperty, value);
  }

  /// <summary>
  /// Gets or sets a font family for the text
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(FontFamilyConverter))]
  [Localizability(LocalizationCategory.Font)]
  public FontFamily FontFamily
  {
    get => (FontFamily)GetValue(FontFamilyProperty);
    set => SetValue(FontFamilyProperty, value);
  }

  /// <summary>
  /// Gets or sets a font style for the text
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(FontStyleConverter))]
  public FontStyle FontStyle
  {
    get => (FontStyle)GetValue(FontStyleProperty);
    set => SetValue(FontStyleProperty, value);
  }

  /// <summary>
  /// Gets or sets a font weight for the text
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(FontWeightConverter))]
  public FontWeight FontWeight
  {
    get => (FontWeight)GetValue(FontWeightProperty);
    set => SetValue(FontWeightProperty, value);
  }

  /// <summary>
  /// Gets or sets a horizontal font stretch for the text
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(FontStretchConverter))]
  public FontStretch FontStretch
  {
    get => (FontStretch)GetValue(FontStretchProperty);
    set => SetValue(FontStretchProperty, value);
  }

  /// <summary>
  /// Gets or sets a font size for the text
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(FontSizeConverter))]
  [Localizability(LocalizationCategory.None)]
  public double FontSize
  {
    get => (double)GetValue(FontSizeProperty);
    set => SetValue(FontSizeProperty, value);
  }

  /// <summary>
  /// Gets or sets a font line height for the text
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(LengthConverter))]
  public double LineHeight
  {
    get => (double)GetValue(LineHeightProperty);
    set => SetValue(LineHeightProperty, value);
  }

  /// <summary>
  /// Gets or sets a line height calculation method for the text
  /// </summary>
  [Category("Font")]
  public LineStackingStrategy LineStackingStrategy
  {
    get => (LineStackingStrategy)GetValue(LineStackingStrategyProperty);
    set => SetValue(LineStackingStrategyProperty, value);
  }

  /// <summary>
  /// Gets or sets a horizontal text alignment for the text
  /// </summary>
  [Category("Font")]
  public TextAlignment TextAlignment
  {
    get => (TextAlignment)GetValue(TextAlignmentProperty);
    set => SetValue(TextAlignmentProperty, value);
  }

  /// <summary>
  /// Gets or sets a trimming behaviour for the text
  /// </summary>
  [Category("Font")]
  public TextTrimming TextTrimming
  {
    get => (TextTrimming)GetValue(TextTrimmingProperty);
    set => SetValue(TextTrimmingProperty, value);
  }

  /// <summary>
  /// Gets or sets a wrapping behaviour for the text
  /// </summary>
  [Category("Font")]
  public TextWrapping TextWrapping
  {
    get => (TextWrapping)GetValue(TextWrappingProperty);
    set => SetValue(TextWrappingProperty, value);
  }

  [Category("Common")]
  [Localizability(LocalizationCategory.Text)]
  public string Text
  {
    get => (string)GetValue(TextProperty);
    set => SetValue(TextProperty, value);
  }

  /// <summary>
  /// Added once per character, the last one included, so "abc" at spacing 2 is 6 units wider.
  /// Negative values narrow the text, and widths are clamped at zero.
  /// </summary>
  [Category("Font")]
  [TypeConverter(typeof(LengthConverter))]
  public double LetterSpacing
  {
    get => (double)GetValue(LetterSpacingProperty);
    set => SetValue(LetterSpacingProperty, value);
  }

  public TextBlockType TextBlockType
  {
    get => (TextBlockType)GetValue(TextBlockTypeProperty);
    set => SetValue(TextBlockTypeProperty, value);
  }

  public ColorThemeType? CurrentTheme  => ApplicationHelper.GetCurrentTheme();

  #region Override

  /// <summary>
  /// Provides class handling for the MeasureOverride that implements basic layout behavior.
  /// </summary>
  /// <param name="availableSize">The available size that parent can give to the child. Normally, the value is the size of the content area.</param>
  /// <returns>The size that this element determines it needs during layout, based on its calculations of children element sizes.</returns>
  protected override Size MeasureOverride(Size availableSize)
  {
    // Null or empty text takes no space, and no rows are built.
    if (string.IsNullOrEmpty(Text))
    {
      _displayedLines = [];
      return new Size(0, 0);
    }

    // Cached for GetFormattedText. OnRender relies on a measure pass having run first.
    _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
    _displayedLines = [];

    // Only the platform newline splits lines; on Windows that is "\r\n", so a lone "\n" stays
    // inside a line. Each piece is laid out on its own.
    var lines = Text?.Split(new[] { Environment.NewLine }, StringSplitOptions.None) ?? new string[] { };
    foreach (var line in lines)
    {
      // Non-negative for any non-empty line, even when nothing fits. It is line.Length - 1 when
      // the whole line fits, and -1 only for an empty line.
      var index = GetOverflowIndex(availableSize.Width, line);

      // Calculate displayed text.
      if (index < 0)
      {
        // A blank source line still takes a row, so hard line breaks keep their spacing.
        _displayedLines.Add(string.Empty);
      }
      else if (index == line.Length - 1)
      {
        _displayedLines.Add(line);
      }
      else
      {
        var tail = string.Empty;
        // NoWrap gives exactly one row per source line: an ellipsis form or a plain cut at the
        // overflow index.
        if (TextWrapping == TextWrapping.NoWrap)
        {
          tail = TextTrimming switch
          {
            TextTrimming.CharacterEllipsis => GetTrimmedTextByChar(availableSize.Width, line, index + 1),
            TextTrimming.WordEllipsis => GetTrimmedTextByWord(availableSize.Width, line, index + 2),
            _ => line.Substring(0, index + 1),
          };
        }
        else if (TextWrapping == TextWrapping.Wrap)
        {
          // Each pass adds one row, broken after the last word that fits, then continues with the
          // rest, leading whitespace removed. A word too wide for any row is cut mid-word.
          var currentLine = line;
          do
          {
            // index is the last character that fits; index + 2 takes in the first one that
            // overflows, so the search backs off to the end of a word.
            var lastWordIndex = GetEndOfLastWord(availableSize.Width, currentLine, index + 2);
            index = lastWordIndex >= 0 ? lastWordIndex + 1 : index + 1;

            tail = currentLine.Substring(0, index).TrimEnd();
            _displayedLines.Add(tail);

            currentLine = currentLine.Substring(index).TrimStart();
            // The loop ends once the remainder fits in one row, that is, its overflow index
            // reaches its last character.
            index = GetOverflowIndex(availableSize.Width, currentLine);
          } while (index + 1 < currentLine.Length);

          // A negative index means nothing remained after the last break, so no extra row is
          // added.
          if (index >= 0)
          {
            tail = currentLine.Substring(0, index + 1);
          }
          else
          {
            // Skips the shared Add below, which would add the last row a second time.
            continue;
          }
        }
        else
        {
          // WrapWithOverflow also breaks at word ends, but a word wider than the row runs on to
          // its next whitespace. Unless TextTrimming is None, that word is then cut with an
          // ellipsis.
          var currentLine = line;
          do
          {
            var lastWordIndex = GetEndOfLastWord(availableSize.Width, currentLine, index + 2);
            if (lastWordIndex >= 0)
            {
              index = lastWordIndex + 1;
              tail = currentLine.Substring(0, index).TrimEnd();
            }
            else
            {
              lastWordIndex = GetEndOfFirstWord(currentLine, index + 1);
              // With no whitespace after the word, the whole remainder becomes this row.
              index = lastWordIndex >= 0 ? lastWordIndex : currentLine.Length;

              if (TextTrimming == TextTrimming.None)
              {
                tail = currentLine.Substring(0, index).TrimEnd();
              }
              else
              {
                tail = GetTrimmedTextByChar(availableSize.Width, currentLine, index);
              }
            }

            _displayedLines.Add(tail);
            currentLine = currentLine.Substring(index).TrimStart();
            index = GetOverflowIndex(availableSize.Width, currentLine);
          } while (index + 1 < currentLine.Length);

          if (index >= 0)
          {
            tail = currentLine.Substring(0, index + 1);
          }
          else
          {
            continue;
          }
        }

        _displayedLines.Add(tail);
      }
    }

    // Width is the widest row; height is the sum of row heights, added up as a side effect of Max
    // visiting every row once. Example: rows of 40×16 and 55×16 give 55×32.
    var height = 0d;
    return new Size(
      _displayedLines.Max(
        line =>
        {
          var measure = GetMeasureSize(line);
          height += measure.Height;
          return measure.Width;
        }
      ), height);
  }

  protected override AutomationPeer OnCreateAutomationPeer()
  {
    // The peer reports Text as the accessible name, so assistive tools get the full string rather
    // than the trimmed or wrapped rows.
    return new TextBlockLSAutomationPeer(this);
  }

  /// <summary>
  /// Draws the visual content.
  /// </summary>
  /// <param name="drawingContext">The drawing instructions for a visual object.</param>
  protected override void OnRender(DrawingContext drawingContext)
  {
    // Nothing to draw until MeasureOverride has built the rows.
    if (_displayedLines is null)
    {
      return;
    }

    Point position = new();
    Size formattedSize = default;

    var tracking = 0d;
    // Fills the full render size, not only the text area. A null Background draws nothing.
    drawingContext.DrawRectangle(
      Background,
      null,
      new Rect(base.RenderSize)
    );

    foreach (var line in _displayedLines)
    {
      switch (TextAlignment)
      {
        case TextAlignment.Center:
          position.X = (ActualWidth - GetRenderSize(line, out _).Width) / 2;
          break;
        case TextAlignment.Right:
          position.X = ActualWidth - GetRenderSize(line, out _).Width;
          break;
        case TextAlignment.Justify:
          position.X = 0d;
          // Spreads the spare width evenly over the row's whitespace characters. Example: 20 units
          // spare and 4 spaces add 5 after each space. A row without whitespace divides by zero,
          // but the result is then never used, since tracking is only added after whitespace.
          tracking = (ActualWidth - GetRenderSize(line, out _).Width) / line.Count(c => char.IsWhiteSpace(c));
          break;
        default:
          position.X = 0d;
          break;
      }

      // A row wider than the element starts at the left edge instead of off to the left.
      if (position.X < 0)
      {
        position.X = 0;
      }

      // Advances by the height of the last glyph drawn on the previous row. The first row starts
      // at Y 0 because formattedSize starts empty.
      position.Y += formattedSize.Height;

      if (string.IsNullOrEmpty(line))
      {
        // Drawing a '\0' glyph gives formattedSize a height, so a blank row still moves the next
        // one down.
        Draw();
        continue;
      }

      // Characters are drawn one at a time because each glyph's measured width is what carries
      // LetterSpacing; one FormattedText for the row would lose it.
      foreach (var @char in line)
      {
        Draw(@char);
      }
    }

    // Draw method has no return statement.
    /// <summary>
    /// Draw
    /// </summary>
    void Draw(char @char = '\0')
    {
      FormattedText formattedText;
      var textSize = GetRenderSize(@char.ToString(), out formattedText);
      drawingContext.DrawText(formattedText, position);
      // This width already includes LetterSpacing; whitespace also gets the Justify tracking.
      position.X += textSize.Width;

      if (char.IsWhiteSpace(@char))
      {
        position.X += tracking;
      }
      formattedSize = textSize;
    }
  }

  #endregion

  #region Private

  /// <summary>
  /// Get the formatted text
  /// </summary>
  /// <param name="input"></param>
  /// <param name="culture"></param>
  /// <returns></returns>
  FormattedText GetFormattedText(string input, CultureInfo culture)
  {
    // Under MaxHeight, a NaN LineHeight uses the font's own height. Alignment is fixed to Left
    // because OnRender places each row itself.
    return new FormattedText(
      input,
      culture,
      FlowDirection,
      _typeface,
      FontSize,
      Foreground,
      VisualTreeHelper.GetDpi(this).PixelsPerDip)
    {
      LineHeight = (LineStackingStrategy.MaxHeight == LineStackingStrategy) ? double.NaN : LineHeight,
      TextAlignment = TextAlignment.Left,
      Trimming = TextTrimming
    };
  }

  /// <summary>
  /// Get the formatted size
  /// </summary>
  /// <param name="formattedText"></param>
  /// <returns></returns>
  Size GetFormattedSize(FormattedText formattedText)
  {
    // Trailing whitespace counts toward the width, and each character adds LetterSpacing. Example:
    // text 30 wide with 5 characters at spacing 1.5 gives 37.5.
    var width = formattedText.WidthIncludingTrailingWhitespace + (formattedText.Text.Length * LetterSpacing);
    // LineHeight only raises a row above the text's own height, never lowers it, whatever the
    // stacking strategy.
    var height = double.IsNaN(LineHeight) || LineHeight < formattedText.Height
      ? formattedText.Height
      : LineHeight;

    return new Size(width >= 0 ? width : 0, height);
  }

  /// <summary>
  /// Get the measure size
  /// </summary>
  /// <param name="input"></param>
  /// <returns></returns>
  Size GetMeasureSize(string input)
  {
    // Measuring uses CurrentUICulture while GetRenderSize uses InvariantCulture, so the two can
    // differ for culture-sensitive text.
    var formattedText = GetFormattedText(input, CultureInfo.CurrentUICulture);
    return GetFormattedSize(formattedText);
  }

  /// <summary>
  /// Get the render size
  /// </summary>
  /// <param name="input"></param>
  /// <param name="formattedText"></param>
  /// <returns></returns>
  Size GetRenderSize(string input, out FormattedText formattedText)
  {
    formattedText = GetFormattedText(input, CultureInfo.InvariantCulture);
    return GetFormattedSize(formattedText);
  }

  /// <summary>
  /// Get the overflow index
  /// </summary>
  /// <param name="maxWidth"></param>
  /// <param name="input"></param>
  /// <returns></returns>
  int GetOverflowIndex(double maxWidth, string input)
  {
    // Empty input has nothing to overflow.
    if (string.IsNullOrEmpty(input))
    {
      return -1;
    }

    // A non-positive width reports index 0 without measuring.
    if (maxWidth <= 0)
    {
      return 0;
    }

    // Measures the whole input first, so a line that fits costs a single measurement.
    return GetOverflowIndex(maxWidth, input, 0, input.Length, input.Length);
  }

  /// <summary>
  /// Get the overflow index
  /// </summary>
  /// <param name="maxWidth"></param>
  /// <param name="input"></param>
  /// <param name="min"></param>
  /// <param name="max"></param>
  /// <param name="count"></param>
  /// <returns></returns>
  int GetOverflowIndex(double maxWidth, string input, int min, int max, int count)
  {
    // Binary search over prefix length: min is the longest prefix known to fit, max the shortest
    // known to overflow, or the full length. Example for length 10: 10 overflows, so try 5; 5
    // fits, try 8; 8 overflows, try 7; 7 fits, so the last fitting index 6 is returned.
    var line = input.Substring(0, count);
    var measure = GetMeasureSize(line);

    // An exact fit ends the search at once.
    if (measure.Width == maxWidth)
    {
      return count - 1;
    }

    if (measure.Width < maxWidth)
    {
      min = count;
      count = min + (int)Math.Ceiling((input.Length - count) / 2d);

      if (count > max)
      {
        count = max;
      }
    }
    else
    {
      max = count;
      count = min + (int)Math.Ceiling((count - min) / 2d);
    }

    if ((min + 1) >= max)
    {
      // Reached only when every character fits; returns the last index rather than one past the
      // end.
      if (min >= input.Length)
      {
        return min - 1;
      }

      return Math.Max(min - 1, 0);
    }

    return GetOverflowIndex(maxWidth, input, min, max, count);
  }

  /// <summary>
  /// Gets the end of the first word index
  /// </summary>
  /// <param name="input"></param>
  /// <param name="index"></param>
  /// <returns></returns>
  int GetEndOfFirstWord(string input, int index)
  {
    // Returns the first whitespace at or after index, or -1 when the rest is one word.
    var max = input.Length;

    while (index < max)
    {
      if (char.IsWhiteSpace(input[index]))
      {
        return index;
      }

      index++;
    }

    return -1;
  }

  /// <summary>
  /// Gets the end of the last word index
  /// </summary>
  /// <param name="maxWidth"></param>
  /// <param name="input"></param>
  /// <param name="count"></param>
  /// <param name="tail"></param>
  /// <returns></returns>
  int GetEndOfLastWord(double maxWidth, string input, int count, string tail = null)
  {
    // Trailing whitespace is dropped so it cannot decide the fit.
    var line = input.Substring(0, count).TrimEnd();
    count = line.Length;

    while (count > 0)
    {
      // line does not shrink inside this loop, so the measurement only changes when a whitespace
      // is reached and the recursion trims again. In effect whole words are dropped. Example:
      // "hello world" too wide but "hello" fitting returns 4.
      var word = line + tail;
      var measure = GetMeasureSize(word);

      if (measure.Width <= maxWidth)
      {
        return count - 1;
      }

      if (char.IsWhiteSpace(line[count - 1]))
      {
        return GetEndOfLastWord(maxWidth, input, count, tail);
      }

      count--;
    }

    // -1 when even the first word plus tail does not fit.
    return -1;
  }

  /// <summary>
  /// Gets the trimmed text by char
  /// </summary>
  /// <param name="maxWidth"></param>
  /// <param name="input"></param>
  /// <param name="count"></param>
  /// <returns></returns>
  string GetTrimmedTextByChar(double maxWidth, string input, int count)
  {
    // Drops one character per call until the prefix plus "…" fits. Returns empty when no prefix
    // does.
    var line = input.Substring(0, count).TrimEnd();
    count = line.Length;

    if (count > 0)
    {
      var word = line + "…";
      var measure = GetMeasureSize(word);

      if (measure.Width <= maxWidth)
      {
        return word;
      }

      return GetTrimmedTextByChar(maxWidth, input, count - 1);
    }

    return string.Empty;
  }

  /// <summary>
  /// Gets the trimmed text by word
  /// </summary>
  /// <param name="maxWidth"></param>
  /// <param name="input"></param>
  /// <param name="count"></param>
  /// <returns></returns>
  string GetTrimmedTextByWord(double maxWidth, string input, int count)
  {
    var tail = "…";
    // Cuts after the last whole word that fits together with the ellipsis. Empty when even the
    // first word does not.
    var index = GetEndOfLastWord(maxWidth, input, count, tail);

    if (index < 0)
    {
      return string.Empty;
    }

    return input.Substring(0, index + 1) + tail;
  }

  #endregion
}

/// <summary>
/// 文本区域自动化的Peer类
/// </summary>
public class TextBlockLSAutomationPeer : FrameworkElementAutomationPeer
{
  public TextBlockLSAutomationPeer(
    TextBlockLS owner
  )
    : base(owner)
  { }

  /// <summary>
  /// <see cref="AutomationPeer.GetLocalizedControlTypeCore"/>
  /// </summary>
  /// <returns></returns>
  protected override string GetLocalizedControlTypeCore() => ControlType.Text.LocalizedControlType;

  /// <summary>
  /// <see cref="FrameworkElementAutomationPeer.GetNameCore"/>
  /// </summary>
  /// <returns></returns>
  protected override string GetNameCore() => ((TextBlockLS)Owner).Text;
}
