/*
 * Declares the update plugin's stored settings as static values keyed by their own property names.
 * Each getter passes Get a default: false, null or empty text.
 */
namespace Torritix.Client.Framework.Plugin.Update.Configurations
{
    using System;
    using Torritix.Obviria.Configuration;

    internal sealed class PersistConfiguration : Config<PersistConfiguration>
    {
        public static ConfigValue<bool> IsEnabled
        {
            get { return Get(false, nameof(IsEnabled)); }
            set { Set(value, nameof(IsEnabled)); }
        }

        public static ConfigValue<DateTime?> EnableAt
        {
            get { return Get<DateTime?>(default(DateTime?), nameof(EnableAt)); }
            set { Set(value, nameof(EnableAt)); }
        }

        /// <summary>
        /// Holds JSON text that only Configuration converts. The empty-text default reads there as
        /// no list.
        /// </summary>
        public static ConfigValue<string> ComponentConsent
        {
            get { return Get(string.Empty, nameof(ComponentConsent)); }
            set { Set(value, nameof(ComponentConsent)); }
        }

        /// <summary>
        /// Unlike the consent and postpone text fields, component IDs are stored directly as a
        /// string array, with null as the default.
        /// </summary>
        public static ConfigValue<string[]> ComponentIDs
        {
            get { return Get<string[]>(default(string[]), nameof(ComponentIDs)); }
            set { Set(value, nameof(ComponentIDs)); }
        }

        public static ConfigValue<string> ComponentPostpone
        {
            get { return Get(string.Empty, nameof(ComponentPostpone)); }
            set { Set(value, nameof(ComponentPostpone)); }
        }
    }
}
