namespace Torritix.Enterprise.Client.Framework.Plugin.ProximitySensor.Constants
{
    /// <summary>
    /// The walk-away lock snooze: none.
    /// </summary>
    public enum SnoozeTimers
    {
        NoSnooze = 0,
    }
}
