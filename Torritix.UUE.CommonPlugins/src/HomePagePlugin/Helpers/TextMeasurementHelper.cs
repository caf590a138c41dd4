/*
 * Measures the size a text block's current text would take when rendered in its font, and uses
 * that measurement to decide whether the text overflows its control. MeasureText builds a
 * FormattedText from the block's typeface, size, brush and flow direction, using the element's
 * pixels per dip. IsTextTrimmed compares the measured width to both the control's actual width and
 * a minimum that the caller supplies.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Helpers
{
    public class TextMeasurementHelper : ITextMeasurementHelper
    {
        private const double DefaultDpi = 96.0;

        public Size MeasureText(UXTextBlock textBlock)
        { 
            if(textBlock == null)
            {
                throw new ArgumentNullException(nameof(textBlock));
            }

            // FormattedText takes pixels per device-independent pixel here; GetDpiSafe reads that
            // from the element and returns DefaultDpi if VisualTreeHelper throws.
            double dpi = GetDpiSafe(textBlock);

            // Formatted text for current control
            Typeface typeface = new Typeface(
                                textBlock.FontFamily,
                                textBlock.FontStyle,
                                textBlock.FontWeight,
                                textBlock.FontStretch);

            FormattedText formattedText = new FormattedText(
                                            textBlock.Text,
                                            CultureInfo.CurrentCulture,
                                            textBlock.FlowDirection,
                                            typeface,
                                            textBlock.FontSize,
                                            textBlock.Foreground,
                                            dpi);

            return new Size(formattedText.Width, formattedText.Height);
        }

        public bool IsTextTrimmed(UXTextBlock textBlock, double widthThreshold)
        {
            if (textBlock == null)
            {
                throw new ArgumentNullException(nameof(textBlock));
            }

            Size size = MeasureText(textBlock);
            // Both conditions must hold. Example: with a threshold of 230, text 250 wide in a
            // 240-wide control counts as trimmed, while text 200 wide in a 180-wide control does
            // not, since 200 is not above 230. Before layout ActualWidth is 0, so only the
            // threshold decides.
            bool textLongerThanControl = size.Width >= textBlock.ActualWidth;
            bool textCheck = size.Width > widthThreshold;
            return textLongerThanControl && textCheck;
        }


        private double GetDpiSafe(UIElement element)
        {
            try
            {
                DpiScale dpiScale = VisualTreeHelper.GetDpi(element);

                return dpiScale.PixelsPerDip;
            }
            catch (Exception)
            {
                // If DPI retrieval fails, default DPI
                return DefaultDpi;
            }
        }
    }
}
