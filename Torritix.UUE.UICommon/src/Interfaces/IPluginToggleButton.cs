namespace Torritix.UUE.UICommon.Interfaces
{
    /// <summary>
    /// The enable/disable switch a plugin page shows in its header.
    /// </summary>
    public interface IPluginToggleButton
    {
        bool IsToggleSwitchEnabledForPlugin { get; set; }
    }
}
