using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Toast.Settings
{
    public sealed class PersistentSetting : Config<PersistentSetting>
    {
        public static ConfigValue<bool> GlobalNotification
        {
            get => Get(true);
            set => Set(value);
        }
    }
}
