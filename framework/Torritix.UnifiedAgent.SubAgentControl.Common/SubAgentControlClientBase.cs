using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.UnifiedAgent.SubAgentControl.Common
{
    /// <summary>
    /// A sub-agent's plugin that hooks the stop requests of the sub-agent managers its plugin manager holds; by
    /// default a request for this sub-agent stops its agent (when one was given).
    /// </summary>
    public abstract class SubAgentControlClientBase : IFrameworkPluginConditionNotification, IDisposable
    {
        private readonly IPluginManager _pluginManager;
        private readonly IAgent _agent;
        private readonly ILog _log;
        private readonly List<ISubAgentClientManagement> _managers = new List<ISubAgentClientManagement>();
        private PluginCondition _pluginCondition;

        protected SubAgentControlClientBase(IPluginManager pluginManager, IAgent agent, Guid subAgentId, ILog log)
        {
            _pluginManager = pluginManager;
            _agent = agent;
            SubAgentId = subAgentId;
            _log = log;
        }

        public Guid SubAgentId { get; }

        protected bool IsDisposed { get; private set; }

        public event EventHandler PluginConditionChangeHandler;

        protected PluginCondition PluginCondition
        {
            get => _pluginCondition;
            set
            {
                _pluginCondition = value;
                PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
            }
        }

        public Task<PluginCondition> CurrentConditionAsync() => Task.FromResult(PluginCondition);

        /// <summary>
        /// Hooks every sub-agent manager not hooked yet.
        /// </summary>
        protected void InitializeSubAgentManager()
        {
            foreach (var manager in _pluginManager.FindPluginsByType(typeof(ISubAgentClientManagement)).OfType<ISubAgentClientManagement>())
            {
                lock (_managers)
                {
                    if (_managers.Contains(manager))
                    {
                        continue;
                    }

                    _managers.Add(manager);
                }

                manager.SacmStopEvent += OnSubAgentManagerSacmStopEvent;
                _log?.Info($"SubAgentControlClientBase - sub-agent manager {manager.GetType().Name} hooked");
            }
        }

        public virtual void OnSubAgentManagerSacmStopEvent(object sender, SubAgentControlDeets e)
        {
            if (e?.SubAgentId == SubAgentId)
            {
                _log?.Info($"SubAgentControlClientBase - stop requested for {SubAgentId}");
                _agent?.StopAgent();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_managers)
                {
                    _managers.ForEach(m => m.SacmStopEvent -= OnSubAgentManagerSacmStopEvent);
                    _managers.Clear();
                }
            }

            IsDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
