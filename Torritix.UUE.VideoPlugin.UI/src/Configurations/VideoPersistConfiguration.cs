/*
 * Declares persisted video plugin settings as static ConfigValue properties on the generic Config
 * base. Each getter calls Get with a literal fallback, and each setter hands the assigned value to
 * Set.
 */
using System;
using Torritix.Obviria.Configuration;

namespace Torritix.UUE.VideoPlugin.UI.Configurations
{
    public sealed class VideoPersistConfiguration : Config<VideoPersistConfiguration>
    {
        /// <summary>
        /// DateTime.MinValue as the fallback sorts before any real timestamp, so an unset value
        /// reads as the earliest possible time.
        /// </summary>
        public static ConfigValue<DateTime> VideoMonthySettingsLastTimeStamp { get => Get(DateTime.MinValue); set => Set(value); }

        public static ConfigValue<bool> ColorProfileExpanded { get => Get(true); set => Set(value); }

        public static ConfigValue<bool> ApplicationColorExpanded { get => Get(true); set => Set(value); }

        public static ConfigValue<bool> DisplayStickyBanner { get => Get(true); set => Set(value); }

        public static ConfigValue<bool> DolbyVisionExpanded { get => Get(true); set => Set(value); }

        public static ConfigValue<string> ResetText { get => Get(string.Empty); set => Set(value); }

        /// <summary>
        /// The Enabled flags fall back to false, unlike the Expanded and banner flags above, which
        /// fall back to true.
        /// </summary>
        public static ConfigValue<bool> ColorProfileEnabled { get => Get(false); set => Set(value); }
        
        public static ConfigValue<bool> ColorProfileEnabledForHdr { get => Get(false); set => Set(value); }

        public static ConfigValue<bool> ApplicationColorEnabled { get => Get(false); set => Set(value); }
        public static ConfigValue<bool> FreshInstallation { get => Get(true); set => Set(value); }
    }
}
