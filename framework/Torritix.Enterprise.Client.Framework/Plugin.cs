using System;
using System.Collections.Generic;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Settings;
using PluginStateChangedEventArgs = Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateChangedEventArgs;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Marks an Enterprise Client Framework plugin; the agent hosts it like any [Plugin].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PluginInfoAttribute : PluginAttribute
    {
        public PluginInfoAttribute(string guid, string name) : base(guid, name)
        {
        }
    }

    /// <summary>
    /// Base of a plugin that publishes a contract: the agent starts it (OnStart), the command router activates it
    /// on its first call (OnActivate), its settings are published under its contract's name.
    /// </summary>
    public abstract partial class Plugin<T> : IAgentPlugin, IContract, IPluginHost where T : Plugin<T>
    {
        private readonly object _Lock = new object();
        private PluginStateInfo _PluginStateInfo = PluginStateInfo.Active;
        private NotifyingActivationMode _NotifyingActivationMode = NotifyingActivationMode.RejectAll;
        private NotifyingMode _NotifyingMode;
        private bool _Active;

        protected Plugin(IAgent agent)
        {
            Agent = agent;
            Instance = (T)this;
            ContractType = ContractManager.GetImplementedContract(GetType());
            CommandRouter = new PluginCommandRouter(ServiceCommandRouter.For(agent), ContractType, GetType().GetCustomAttribute<PluginAttribute>()?.Name);
        }

        public static T Instance { get; private set; }

        public IAgent Agent { get; }

        public PluginCommandRouter CommandRouter { get; }

        public PluginSettings PluginSettings { get; private set; }

        public IConfigurationHandler ConfigurationHandler { get; private set; }

        /// <summary>
        /// The contract the plugin publishes (its first IContract interface).
        /// </summary>
        protected Type ContractType { get; }

        public bool IsActive => _Active;

        public PluginStateInfo PluginStateInfo
        {
            get => _PluginStateInfo;
            protected set
            {
                PluginStateInfo previous = _PluginStateInfo;
                _PluginStateInfo = value;
                if (previous?.State != value?.State)
                {
                    OnPluginStateChanged(new PluginStateChangedEventArgs(previous, value));
                }
            }
        }

        Settings.PluginSettings IPluginHost.Settings => PluginSettings;

        public AgentPluginInfo GetAgentPluginInfo()
        {
            PluginAttribute plugin = GetType().GetCustomAttribute<PluginAttribute>();
            return new AgentPluginInfo
            {
                PluginName = plugin?.Name ?? GetType().Name,
                PluginGuid = plugin?.Id ?? Guid.Empty,
                PluginVersion = plugin?.Version,
                PluginApiVersion = plugin?.Version,
                PluginDescription = plugin?.Description,
            };
        }

        void IAgentPlugin.OnStartPlugin()
        {
            PluginSettings = new PluginSettings(ContractType?.Name ?? GetType().Name, CreateSettingsHandler());
            ConfigurationHandler = CreateConfigurationHandler();
            OnStart();
            if (_NotifyingActivationMode == NotifyingActivationMode.ActivatedAlways)
            {
                Activate();
            }
        }

        void IAgentPlugin.OnStopPlugin()
        {
            lock (_Lock)
            {
                if (_Active)
                {
                    _Active = false;
                    OnDeactivate();
                }
            }

            OnStop();
        }

        /// <summary>
        /// Runs OnActivate once, before the first call the plugin serves.
        /// </summary>
        public void Activate()
        {
            lock (_Lock)
            {
                if (!_Active)
                {
                    _Active = true;
                    OnActivate();
                }
            }
        }

        void IPluginHost.Notify(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            if (_NotifyingMode == null || !_NotifyingMode.Accepts(eventId))
            {
                return;
            }

            if (!_Active && _NotifyingActivationMode != NotifyingActivationMode.ActivatedNone && _NotifyingActivationMode != NotifyingActivationMode.BackgroundWithTriggers && _NotifyingActivationMode != NotifyingActivationMode.Manual)
            {
                Activate();
            }

            OnNotification(eventId, source, eventType, args);
        }

        /// <summary>
        /// Takes the notifications <paramref name="notifyingMode"/> accepts; <paramref name="activationMode"/> says
        /// whether one activates the plugin.
        /// </summary>
        protected void EnableNotifying(NotifyingActivationMode activationMode, NotifyingMode notifyingMode)
        {
            _NotifyingActivationMode = activationMode;
            _NotifyingMode = activationMode == NotifyingActivationMode.RejectAll ? null : notifyingMode;
        }

        protected void DisableNotifying()
        {
            _NotifyingActivationMode = NotifyingActivationMode.RejectAll;
            _NotifyingMode = null;
        }

        protected SettingsItem GetItem(SettingsName name) => PluginSettings.GetItem(name);

        PluginStateInfo IContract.GetPluginState() => PluginStateInfo;

        void IContract.OnUserAction(ActionInfo actionInfo) => OnUserAction(actionInfo);

        protected virtual SettingsRequestHandler[] CreateSettingsHandler() => Array.Empty<SettingsRequestHandler>();

        protected virtual IConfigurationHandler CreateConfigurationHandler() => null;

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnUserAction(ActionInfo actionInfo)
        {
        }

        protected virtual void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
        }

        protected virtual void OnPluginStateChanged(PluginStateChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// A plugin's way to other plugins' contracts (through the service proxies, as its contract) and to notify them.
    /// </summary>
    public sealed class PluginCommandRouter : IPluginCommandRouter
    {
        private readonly ServiceCommandRouter _Router;
        private readonly Type _CallerContractType;
        private readonly string _Source;

        internal PluginCommandRouter(ServiceCommandRouter router, Type callerContractType, string source)
        {
            _Router = router;
            _CallerContractType = callerContractType;
            _Source = source;
        }

        /// <summary>
        /// The contract's proxy, or null when no started plugin publishes it.
        /// </summary>
        public TContract Get<TContract>() where TContract : IContract => _Router.Get<TContract>(_CallerContractType);

        public void NotifyAll(Guid eventId, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Router.NotifyAll(eventId, _Source, eventType, args);
        }

        public void Notify<TContract>(Guid eventId, string eventType, IReadOnlyList<NotificationArgument> args) where TContract : IContract
        {
            _Router.Notify(typeof(TContract), eventId, _Source, eventType, args);
        }
    }
}
