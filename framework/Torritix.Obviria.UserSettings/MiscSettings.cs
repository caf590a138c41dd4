using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.UserSettings.Configuration
{
    public sealed class MiscSettings : Config<MiscSettings>
    {
        /// <summary>Test settings: scans take every plugin update and may use a given system ID.</summary>
        public sealed class Test : Config<Test>
        {
            public static ConfigValue<bool> TestMode
            {
                get { return Get(false); }
                set { Set(value); }
            }

            /// <summary>The system ID scans use instead of this system's; null for none.</summary>
            public static ConfigValue<string> TestSystemID
            {
                get { return Get((string)null); }
                set { Set(value); }
            }
        }
    }
}
