using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Contract.Notification;

namespace Torritix.Enterprise.Client.Framework.Agent
{
    /// <summary>
    /// A plain agent plugin (not a Plugin&lt;T&gt;) that takes the notifications the command router sends.
    /// </summary>
    public interface IPluginNotificationHandler
    {
        void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args);
    }

    /// <summary>
    /// What an agent keeps for its plugins.
    /// </summary>
    public interface IPluginStorage
    {
        PluginEventManager GetEventManager();
    }

    /// <summary>
    /// The agent's plugin storage: one event manager per agent.
    /// </summary>
    public class AgentPluginStorage : IPluginStorage
    {
        private static readonly ConditionalWeakTable<IAgent, PluginEventManager> _EventManagers = new ConditionalWeakTable<IAgent, PluginEventManager>();
        private readonly IAgent _Agent;

        public AgentPluginStorage(IAgent agent)
        {
            _Agent = agent;
        }

        public PluginEventManager GetEventManager() => _EventManagers.GetValue(_Agent, _ => new PluginEventManager());
    }

    /// <summary>
    /// The notifications each registered handler takes: all, all but some, or only some event ids.
    /// </summary>
    public class PluginEventManager
    {
        private readonly Dictionary<IPluginNotificationHandler, Func<Guid, bool>> _Handlers = new Dictionary<IPluginNotificationHandler, Func<Guid, bool>>();

        public void RegisterAlways<T>(T plugin) where T : IPluginNotificationHandler => Register(plugin, _ => true);

        public void RegisterExcluding<T>(T plugin, IEnumerable<Guid> eventIds) where T : IPluginNotificationHandler
        {
            var excluded = new HashSet<Guid>(eventIds);
            Register(plugin, id => !excluded.Contains(id));
        }

        public void RegisterIncluding<T>(T plugin, IEnumerable<Guid> eventIds) where T : IPluginNotificationHandler
        {
            var included = new HashSet<Guid>(eventIds);
            Register(plugin, included.Contains);
        }

        public void Unregister<T>(T plugin) where T : IPluginNotificationHandler
        {
            lock (_Handlers)
            {
                _Handlers.Remove(plugin);
            }
        }

        public void Notify(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            List<IPluginNotificationHandler> handlers;
            lock (_Handlers)
            {
                handlers = _Handlers.Where(item => item.Value(eventId)).Select(item => item.Key).ToList();
            }

            foreach (IPluginNotificationHandler handler in handlers)
            {
                handler.OnNotification(eventId, source, eventType, args);
            }
        }

        private void Register(IPluginNotificationHandler plugin, Func<Guid, bool> accepts)
        {
            lock (_Handlers)
            {
                _Handlers[plugin] = accepts;
            }
        }
    }
}
