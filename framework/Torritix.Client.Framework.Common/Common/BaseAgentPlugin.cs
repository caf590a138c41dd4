using System;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The base of an agent plugin: its identity comes from its [Plugin] and [Descriptor] attributes, and it
    /// reports its condition: running once started, stopped once stopped, error when its start throws.
    /// </summary>
    public abstract class BaseAgentPlugin : IAgentPlugin, IFrameworkPluginConditionNotification, IDisposable
    {
        private PluginCondition _pluginCondition;

        protected BaseAgentPlugin(IAgent agent, string logId)
        {
            Agent = agent ?? throw new ArgumentNullException(nameof(agent));
            Log = agent.CreateLogger(logId, GetType());
        }

        protected IAgent Agent { get; }

        protected ILog Log { get; }

        /// <summary>
        /// The condition this plugin reports; setting it tells the subscribers of
        /// <see cref="PluginConditionChangeHandler"/>.
        /// </summary>
        protected PluginCondition PluginCondition
        {
            get => _pluginCondition;
            set
            {
                _pluginCondition = value;
                PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler PluginConditionChangeHandler;

        public Task<PluginCondition> CurrentConditionAsync() => Task.FromResult(PluginCondition);

        public virtual AgentPluginInfo GetAgentPluginInfo()
        {
            PluginAttribute plugin = GetType().GetCustomAttribute<PluginAttribute>();
            return new AgentPluginInfo
            {
                PluginName = plugin?.Name ?? GetType().Name,
                PluginGuid = plugin?.Id ?? Guid.Empty,
                PluginVersion = plugin?.Version,
                PluginApiVersion = plugin?.Version,
                PluginDescription = GetType().GetCustomAttribute<DescriptorAttribute>()?.Description ?? plugin?.Description,
            };
        }

        public void OnStartPlugin()
        {
            try
            {
                OnPluginStarting();
                PluginCondition = new PluginRunningCondition();
            }
            catch
            {
                PluginCondition = new PluginErrorCondition();
                throw;
            }
        }

        public void OnStopPlugin()
        {
            try
            {
                OnPluginStopping();
            }
            finally
            {
                PluginCondition = new PluginStoppedCondition();
            }
        }

        /// <summary>
        /// Called when the agent starts the plugin.
        /// </summary>
        protected virtual void OnPluginStarting()
        {
        }

        /// <summary>
        /// Called when the agent stops the plugin.
        /// </summary>
        protected virtual void OnPluginStopping()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
