namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// A plugin of the framework as other code reaches it: through its command router.
    /// </summary>
    public interface PluginPrinciple
    {
        PluginCommandRouter CommandRouter { get; }
    }

    public abstract partial class Plugin<T> : PluginPrinciple
    {
        /// <summary>
        /// The plugin's name, as its attribute gives it.
        /// </summary>
        protected string PluginName => GetAgentPluginInfo().PluginName;
    }
}
