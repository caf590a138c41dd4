/*
 * Holds the power plugin's string constants: two GUID identifiers in braced registry form, vector
 * path data for the tile icon, and three key names.
 */
using System;

namespace Torritix.UUE.PowerPlugin.UI.Constants
{
    public class PowerPluginConstants
    {
        public const string PowerPluginId = "{6882607A-630D-4F94-BE88-1251C1CBFD4D}";
        public const string TakeOverScreenPluginId = "{781182CF-C2CF-4A86-9B58-FD9F69F80C3C}";
        /// <summary>
        /// WPF path markup built from M, H, V, L and Z drawing commands. Each command's coordinates
        /// are relative to the icon's own drawing area, so editing one number moves that point of
        /// the shape.
        /// </summary>
        public const string PowerPluginTileIconPath = "M16.4871 3.30687V0.171875H10.1121V2.73688H11.6121V1.67188H14.8671V3.17188H13.9971L13.2471 4.67188H18.2121V22.0719H8.3271V17.1669L6.8271 18.9669V23.6319H19.8921V3.30687H16.4871Z M6.7671 16.5819L12.7671 9.78687H9.3321L11.8521 4.29688H5.4921L0.7971 14.1069H4.1871L0.1521 24.1719L6.7671 16.5819ZM3.2721 12.5469L6.4521 5.85687H9.4521L6.7971 11.2719H9.2871L5.0271 16.1919L6.5271 12.5469H3.2721Z";
        public const string ViewAutoIdKey = "View-Auto ID";
        public const string ControlAutoIdKey = "Control-Auto ID";
        public const string ActionKey = "Action";
    }
}
