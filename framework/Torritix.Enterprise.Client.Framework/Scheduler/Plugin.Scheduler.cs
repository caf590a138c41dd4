using Torritix.Enterprise.Client.Framework.Scheduler;

namespace Torritix.Enterprise.Client.Framework
{
    public abstract partial class Plugin<T>
    {
        private IPluginScheduler _Scheduler;

        /// <summary>
        /// The plugin's events on the agent's scheduler, made on first use.
        /// </summary>
        public IPluginScheduler Scheduler => _Scheduler ??= new PluginScheduler(GetAgentPluginInfo().PluginGuid);
    }
}
