using System;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.Toast.Settings
{
    internal static class ProxySettings
    {
        public static ProxySettingsItem[] CreateProxySettings(Toast toast)
        {
            return new[]
            {
                new ProxySettingsItem(
                    new SettingsName("GlobalNotification"),
                    value =>
                    {
                        toast.SetGlobalNotificationsEnabled(Convert.ToBoolean(value));
                        return SettingsChangeResult.Success();
                    },
                    () => toast.GetGlobalNotificationsEnabled(),
                    new SettingsMetadata("Enable/Disable all notifications", new[] { bool.TrueString, bool.FalseString })),
            };
        }
    }
}
