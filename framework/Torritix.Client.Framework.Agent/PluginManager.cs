using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// A plugin the agent created, with what its attributes say of it.
    /// </summary>
    internal sealed class PluginEntry
    {
        public PluginEntry(object instance, PluginAttribute attribute)
        {
            Instance = instance;
            Attribute = attribute;
            Requires = instance.GetType().GetCustomAttributes(typeof(PluginRequires), false).Cast<PluginRequires>().ToArray();
        }

        public object Instance { get; }

        public PluginAttribute Attribute { get; }

        public PluginRequires[] Requires { get; }

        public string Name => Attribute.Name ?? Instance.GetType().Name;

        /// <summary>
        /// Refused plugins (a requirement is missing) are neither started nor found.
        /// </summary>
        public bool Refused { get; set; }

        public bool Started { get; set; }
    }

    /// <summary>
    /// Finds the agent's plugins by the types they implement (the interfaces they publish among them) or by id.
    /// </summary>
    internal sealed class PluginManager : IPluginManager
    {
        private readonly List<PluginEntry> _entries = new List<PluginEntry>();
        private readonly ILog _log;

        public PluginManager(ILog log)
        {
            _log = log;
        }

        public event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        public event EventHandler<PluginsStoppedEventArgs> PluginsStopped;

        internal void SetEntries(IEnumerable<PluginEntry> entries)
        {
            lock (_entries)
            {
                _entries.Clear();
                _entries.AddRange(entries);
            }
        }

        public IFrameworkPlugin FindPluginByType(Type type, PluginResolution resolution = PluginResolution.Default)
            => FindPluginsByType(type, resolution).FirstOrDefault();

        public T FindPluginByType<T>(PluginResolution resolution = PluginResolution.Default)
            => (T)(object)FindPluginByType(typeof(T), resolution);

        public List<IFrameworkPlugin> FindPluginsByType(Type type, PluginResolution resolution = PluginResolution.Default)
        {
            bool startedOnly = resolution == PluginResolution.NonDisabledOnly || resolution == PluginResolution.OnlyStarted
                               || resolution == PluginResolution.ResolveOnlyActive;
            lock (_entries)
            {
                return _entries.Where(e => !e.Refused && (!startedOnly || e.Started) && type.IsInstanceOfType(e.Instance))
                               .Select(e => e.Instance).OfType<IFrameworkPlugin>().ToList();
            }
        }

        public Task<T> FindPluginByTypeAsync<T>(PluginResolution resolution = PluginResolution.Default)
            => Task.FromResult(FindPluginByType<T>(resolution));

        public Task<List<IFrameworkPlugin>> FindPluginsByTypeAsync(Type type, PluginResolution resolution = PluginResolution.Default)
            => Task.FromResult(FindPluginsByType(type, resolution));

        public IFrameworkPlugin FindPluginByGuid(Guid id)
        {
            lock (_entries)
            {
                return _entries.FirstOrDefault(e => !e.Refused && e.Attribute.Id == id)?.Instance as IFrameworkPlugin;
            }
        }

        public AgentPluginInfo GetPluginInfo(IFrameworkPlugin plugin)
        {
            if (plugin is IAgentPlugin agentPlugin)
            {
                return agentPlugin.GetAgentPluginInfo();
            }

            PluginEntry entry;
            lock (_entries)
            {
                entry = _entries.FirstOrDefault(e => ReferenceEquals(e.Instance, plugin));
            }

            return entry == null ? null : new AgentPluginInfo
            {
                PluginName = entry.Name,
                PluginGuid = entry.Attribute.Id,
                PluginVersion = entry.Attribute.Version,
                PluginApiVersion = entry.Attribute.Version,
                PluginDescription = entry.Attribute.Description,
            };
        }

        internal void RaisePluginsStarted(IReadOnlyList<IFrameworkPlugin> plugins)
            => Raise(PluginsStarted, new PluginsStartedEventArgs(this, plugins));

        internal void RaisePluginsStopped(IReadOnlyList<IFrameworkPlugin> plugins)
            => Raise(PluginsStopped, new PluginsStoppedEventArgs(this, plugins));

        private void Raise<TArgs>(EventHandler<TArgs> handler, TArgs args)
        {
            if (handler == null)
            {
                return;
            }

            // One throwing subscriber must not keep the others from hearing of the change.
            foreach (EventHandler<TArgs> subscriber in handler.GetInvocationList().Cast<EventHandler<TArgs>>())
            {
                try
                {
                    subscriber(this, args);
                }
                catch (Exception ex)
                {
                    _log.Error(ex, $"A {typeof(TArgs).Name} handler failed");
                }
            }
        }
    }
}
