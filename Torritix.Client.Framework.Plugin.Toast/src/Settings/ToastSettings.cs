using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Toast.Settings
{
    /// <summary>
    /// How toasts reach the user (Environment\ToastSettings.cfg): the UI launcher ("uue": the toast adapter plugin;
    /// empty: the UWP app by package family and application id; else a protocol).
    /// </summary>
    public sealed class ToastSettings : Config<ToastSettings>
    {
        public static ConfigValue<string> LaunchUi => Get("uue");

        public static ConfigValue<string> PackageFamilyName => Get(string.Empty);

        public static ConfigValue<string> ApplicationId => Get(string.Empty);

        public static ConfigValue<string> UwpLaunchArgs => Get(string.Empty);
    }
}
