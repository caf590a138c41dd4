/*
 * Exposes, through a static call, the color theme currently installed in the framework
 * ResourceManager; the result may be null.
 */
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;

namespace Torritix.UUE.UICommon.Helpers
{
    public class ApplicationHelper
    {
        public static ColorThemeType? GetCurrentTheme()
        {
            return ResourceManager.CurrentlyInstalledColorUIThemeType;
        }
    }
}
