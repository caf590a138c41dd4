using System;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Enterprise.Client.Framework
{
    public abstract partial class Plugin<T>
    {
        private PluginStorage _Storage;

        /// <summary>
        /// The agent's events and the plugin's activation, as the plugin reaches them.
        /// </summary>
        public PluginStorage Storage => _Storage ??= new PluginStorage(Agent, ContractType, Activate);
    }

    public sealed class PluginStorage
    {
        private readonly IAgent _Agent;
        private readonly Type _Contract;
        private readonly Action _Activate;

        internal PluginStorage(IAgent agent, Type contract, Action activate)
        {
            _Agent = agent;
            _Contract = contract;
            _Activate = activate;
        }

        public void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler) => _Agent.RegisterForEvent(eventId, handler);

        public void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler) => _Agent.UnregisterForEvent(eventId, handler);

        /// <summary>
        /// Activates the plugin that publishes <paramref name="contract"/>: this plugin's own contract.
        /// </summary>
        public void ActivatePlugin(Type contract)
        {
            if (contract == _Contract)
            {
                _Activate();
            }
        }
    }
}
