/*
 * Declares two boolean plugin configuration items that switch suggestions and sticky banners. Both
 * default to true, have no validators, and carry metadata offering "True" and "False" as values.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;

namespace RalveZa.Plugin.LorveVan
{
    internal sealed class Settings : Config<Settings>
    {
        public static ConfigItem<bool> Suggestions
        {
            get
            {
                // Each property read calls Get with fresh metadata, and the item is keyed by the
                // property's own name through nameof, so renaming the property changes the
                // configuration key.
                return Get<bool>(true,
                    (ConfigMetadata)new SettingsMetadata("Suggestions are recommendations displayed on the GUI home page", new string[] { "True", "False" }, false, false, false),
                    (ConfigValidator<ConfigValue<bool>>)null,
                    (ConfigValidator<ConfigMetadata>)null,
                    nameof(Suggestions));
            }
        }

        public static ConfigItem<bool> StickyBanners
        {
            get
            {
                return Get<bool>(true,
                    (ConfigMetadata)new SettingsMetadata("Sticky Banners are messages displayed within various feature/module pages in the GUI", new string[] { "True", "False" }, false, false, false),
                    (ConfigValidator<ConfigValue<bool>>)null,
                    (ConfigValidator<ConfigMetadata>)null,
                    nameof(StickyBanners));
            }
        }
    }
}
