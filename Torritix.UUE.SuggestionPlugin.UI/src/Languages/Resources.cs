using System.Globalization;
using System.Resources;

namespace Torritix.UUE.SuggestionPlugin.UI.Languages
{
    /// <summary>
    /// The suggestion tiles' strings (Languages/Resources.resx).
    /// </summary>
    public class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("Torritix.UUE.SuggestionPlugin.UI.Languages.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string Button_Title => ResourceManager.GetString(nameof(Button_Title), Culture);

        public static string Power_Battery_Title => ResourceManager.GetString(nameof(Power_Battery_Title), Culture);

        public static string Power_Battery_Description => ResourceManager.GetString(nameof(Power_Battery_Description), Culture);

        public static string Power_Thermal_Title => ResourceManager.GetString(nameof(Power_Thermal_Title), Culture);

        public static string Power_Thermal_Description => ResourceManager.GetString(nameof(Power_Thermal_Description), Culture);

        public static string Display_Title => ResourceManager.GetString(nameof(Display_Title), Culture);

        public static string Display_Description => ResourceManager.GetString(nameof(Display_Description), Culture);
    }
}
