namespace Torritix.UnifiedAgent.Common
{
    /// <summary>
    /// Which plugin files the agent accepts.
    /// </summary>
    public enum PluginValidationSchema
    {
        Trusted,
    }
}
