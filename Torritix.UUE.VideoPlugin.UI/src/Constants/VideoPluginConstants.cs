/*
 * Holds the plugin's fixed identifier and the vector path markup for its tile icon.
 */
namespace Torritix.UUE.VideoPlugin.UI.Constants
{    
    public class VideoPluginConstants
    {
        /// <summary>
        /// Identifier string kept as text, not as a Guid value.
        /// </summary>
        public const string VideoPluginId = "976FDE39-03A3-47BA-A488-9D2DB0EA470B";

        /// <summary>
        /// Path markup split over two literals. Both are constants, so the concatenation is folded
        /// into one string at compile time, and the two parts must stay space-separated.
        /// </summary>
        public const string VideoPluginTileIconPath = "M4.845 9.945L23.64 4.5L22.32 0L0 6.405L1.2 10.605V24H24V9.945H4.845ZM14.04 5.745L11.595 6.45L9.375 5.28L11.805 4.575L14.04 5.745ZM13.905 3.975L16.335 3.285L18.54 4.5L16.14 5.19L13.905 3.975ZM9.51 7.05L6.99 7.77L4.875 6.57L7.29 5.88L9.51 7.05ZM21.78 3.525L20.61 3.855L18.42 2.685L21.3 1.86L21.78 3.525ZM2.865 7.155L4.965 8.355L2.325 9.105L1.845 7.5L2.865 7.215V7.155ZM22.5 22.5H2.7V11.46H22.5V22.5Z " +
            "M9.15 12.18V21.705L17.49 16.86L9.15 12.18ZM10.965 15.09L14.235 16.86L10.965 18.63V15.09Z";
    }
}
