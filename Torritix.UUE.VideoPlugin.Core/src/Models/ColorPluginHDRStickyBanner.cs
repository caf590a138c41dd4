namespace Torritix.UUE.VideoPlugin.Core.Models
{
    /// <summary>
    /// ColorPlugin HDR sticky banner details
    /// </summary>
    public class ColorPluginHDRStickyBanner
    {
        /// <summary>
        /// Property to Determine if HDR Alert should be raised
        /// </summary>
        public bool ShowHDRAlert { get; set; }

        /// <summary>
        /// Stores the HDR Alert Message
        /// </summary>
        public string HDRAlertMessage { get; set; }

        /// <summary>
        /// Stores the HDR Alert Hyperlink Text
        /// </summary>
        public string HDRAlertHyperlinkText { get; set; }
    }
}
