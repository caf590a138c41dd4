namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// What the agent tells its host program about itself.
    /// </summary>
    public enum AgentNotification
    {
        Stopping,
        Stopped,
    }
}
