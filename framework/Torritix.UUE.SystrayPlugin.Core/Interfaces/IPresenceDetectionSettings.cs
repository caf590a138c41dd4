namespace Torritix.UUE.SystrayPlugin.Core.Interfaces
{
    /// <summary>
    /// The presence-detection plugin's settings, with the configuration reset the systray notification plugin retries.
    /// </summary>
    public interface IPresenceDetectionSettings : PresenceDetectionPlugin.Core.Interfaces.IPresenceDetectionSettings
    {
        void ResetConfiguration();
    }
}
