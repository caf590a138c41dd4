/*
 * Pack URI prefix for light-theme images; the view model appends an image file name to it.
 */
namespace Torritix.UUE.CommonPlugins.HomePagePlugin.Constants
{
    public class HomePagePluginConstants
    {
        public const string LightThemePath = "pack://application:,,,/Torritix.UUE.CommonPlugins;component/HomePagePlugin/Assets/LightTheme/";
    }
}
