namespace Torritix.Enterprise.Client.Framework.Contract.ProximitySensor
{
    /// <summary>
    /// How the last onlooker detections were notified: not yet, none, a single toast, or frequent ones.
    /// </summary>
    public enum OnLookerEventType
    {
        NotSet = 0,
        NoEvent,
        Single,
        Frequent,
    }
}
