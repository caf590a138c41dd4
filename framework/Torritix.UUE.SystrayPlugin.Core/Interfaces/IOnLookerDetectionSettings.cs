namespace Torritix.UUE.SystrayPlugin.Core.Interfaces
{
    /// <summary>
    /// The presence-detection plugin's onlooker settings, with the command-router connection check the systray popup makes.
    /// </summary>
    public interface IOnLookerDetectionSettings : PresenceDetectionPlugin.Core.Interfaces.IOnLookerDetectionSettings
    {
        bool IsCommandRouterClientConnected(ref string errorMessage);

        void ReInitialize();
    }
}
