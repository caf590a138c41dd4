namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Helpers
{
    using System.Windows;
    using Torritix.Client.Framework.UX.WPF.Controls;

    /// <summary>
    /// Provides helper methods for measuring text dimensions.
    /// </summary>
    public interface ITextMeasurementHelper
    {
        /// <summary>
        /// Measures the dimensions of the given UX text block.
        /// </summary>
        /// <param name="textBlock">The text block to measure.</param>
        /// <returns>A Size struct representing the width and height of the text.</returns>
        Size MeasureText(UXTextBlock textBlock);

        /// <summary>
        /// Determines whether the text in the given text block exceeds the specified width threshold.
        /// </summary>
        /// <param name="textBlock">The text block to check.</param>
        /// <param name="widthThreshold">The maximum allowed width.</param>
        /// <returns>True if the text width exceeds the threshold; otherwise, false.</returns>
        bool IsTextTrimmed(UXTextBlock textBlock, double widthThreshold = 0d);
    }
}
