namespace Torritix.Enterprise.Client.Framework.Common
{
    /// <summary>
    /// Contract names and the settings of other plugins that plugins refer to.
    /// </summary>
    public static class Names
    {
        public const string IBiosAlert = "IBiosAlert";
        public const string IDynamicCharge = "IDynamicCharge";
        public const string IBatteryExtender = "IBatteryExtender";
        public static readonly Contract.Settings.SettingsName IDynamicChargeState = new Contract.Settings.SettingsName("IDynamicCharge.State");
    }
}
