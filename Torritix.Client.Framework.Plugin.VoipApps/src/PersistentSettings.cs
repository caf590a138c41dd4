/*
 * Holds a persisted unsigned counter of how often the multiple-VoIP-call on-screen display has
 * popped up. It is read and written through the Config base's Get and Set, keyed by the property
 * name, and defaults to 0.
 */
using Torritix.Obviria.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;

namespace RalveZa.Plugin.VoipAppsPlugin
{
    [ExcludeFromCodeCoverage]
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        static PersistentSettings() { }

        // Multiple voip Call OSD popped up count for each session
        public static ConfigValue<UInt32> MultipleVoipCallOSDPoppedCount
        {
            get { return Get(0U, nameof(MultipleVoipCallOSDPoppedCount)); }
            set { Set(value, nameof(MultipleVoipCallOSDPoppedCount)); }
        }
    }
}
