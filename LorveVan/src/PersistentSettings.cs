/*
 * Holds named, typed settings on top of the Config<PersistentSettings> base. Each property reads
 * through Get with a default value and writes through Set, using the property's own name as the
 * key.
 */
using System;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        static PersistentSettings()
        {
        }

        public static ConfigValue<DateTime> OOBECompleteDateTime
        {
            // Returns DateTime.MinValue until a value is set, which OobeCheck treats as "no
            // completion time saved".
            get { return Get(DateTime.MinValue, nameof(OOBECompleteDateTime)); }
            set { Set(value, nameof(OOBECompleteDateTime)); }
        }

        public static ConfigValue<bool> NeedToSaveOOBECompleteDateTime
        {
            get { return Get(false, nameof(NeedToSaveOOBECompleteDateTime)); }
            set { Set(value, nameof(NeedToSaveOOBECompleteDateTime)); }
        }
    }
}
