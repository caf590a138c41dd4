namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The start group of a plugin: the agent starts the groups in this order, and a plugin after the plugins
    /// it requires.
    /// </summary>
    public enum PluginOrderGroupType
    {
        Unspecified = 0,
        None = Unspecified,
        SystemCore,
        LowAgent,
        LayerMiddle,
        Normal,
        VendorQuery,
        AfterDefaultOrderGroup,
        IndependentPluginNoReportServ,
        Tray,
        LayerMiddle100
    }
}
