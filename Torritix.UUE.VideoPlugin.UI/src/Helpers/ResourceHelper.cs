/*
 * Finds icon images in the application's resources. A name is upper-cased and trimmed, replaced by
 * its localized resource string when one exists, and combined with an active or inactive prefix to
 * form the key. The refresh icon uses one fixed key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Torritix.UUE.VideoPlugin.UI.Helpers
{
    [ExcludeFromCodeCoverage]
    internal class ResourceHelper
    {
        private const string c_formatResourceKey = "icon-{0}-{1}";

        internal static ImageSource GetIcon(string name, bool isActive)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            name = name.ToUpper().Trim();

            var resourceValue = ColorProfiles.Languages.Resources.ResourceManager.GetString(name);
            if (resourceValue != null)
            {
                name = resourceValue.ToUpper().Trim();
            }

            // For the name "bright" with no resource string and isActive true, the key is
            // icon-active-BRIGHT.
            string k = string.Format(c_formatResourceKey, isActive ? "active" : "inactive", name);
            return Application.Current.FindResource(k) as ImageSource;
        }

        internal static ImageSource GetRefreshIcon()
        {
            string key = "icon-refresh";
            return Application.Current.FindResource(key) as ImageSource;
        }
    }
}
