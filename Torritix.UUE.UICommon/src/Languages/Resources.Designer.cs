using System.Globalization;
using System.Resources;

namespace Torritix.UUE.UICommon.Languages
{
    /// <summary>
    /// The strings of Resources.resx (the class the resource designer keeps beside it).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Torritix.UUE.UICommon.Languages.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string Slider_AutomationPeerControlType => ResourceManager.GetString("Slider_AutomationPeerControlType", Culture);

        internal static string TabControl_AutomationPeerControlType => ResourceManager.GetString("TabControl_AutomationPeerControlType", Culture);

        internal static string TabItem_AutomationPeerControlType => ResourceManager.GetString("TabItem_AutomationPeerControlType", Culture);

        internal static string CustomUXCheckBox_Checked => ResourceManager.GetString("CustomUXCheckBox_Checked", Culture);

        internal static string CustomUXCheckBox_UnChecked => ResourceManager.GetString("CustomUXCheckBox_UnChecked", Culture);

        internal static string Enable => ResourceManager.GetString("Enable", Culture);

        internal static string Disable => ResourceManager.GetString("Disable", Culture);

        internal static string On => ResourceManager.GetString("On", Culture);

        internal static string Off => ResourceManager.GetString("Off", Culture);

        internal static string WelcomeScreenTitle => ResourceManager.GetString("WelcomeScreenTitle", Culture);

        internal static string TimeLimitationMessage => ResourceManager.GetString("TimeLimitationMessage", Culture);

        internal static string GoToDashboardAndReturnMessage => ResourceManager.GetString("GoToDashboardAndReturnMessage", Culture);
    }
}
