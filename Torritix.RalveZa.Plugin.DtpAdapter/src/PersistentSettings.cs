using Torritix.Obviria.Configuration;

namespace RalveZa.Plugin.DtpAdapter
{
    /// <summary>
    /// The adapter's records kept in DtpAdapter.cfg: the apps' periodic collection requests and
    /// their subscriptions, each an XML text.
    /// </summary>
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        public static ConfigValue<string> AppRequestRecords
        {
            get => Get("<requests />");
            set => Set(value);
        }

        public static ConfigValue<string> AppSubscriptionRecords
        {
            get => Get("<subscriptions />");
            set => Set(value);
        }
    }
}
