using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Request;

namespace Torritix.Enterprise.Client.Framework.Link
{
    /// <summary>
    /// The command router of an agent: finds the started plugin that publishes a contract and calls it through the
    /// service-side proxy (which activates the plugin and opens the request context).
    /// </summary>
    public sealed class ServiceCommandRouter
    {
        private const string ServiceProxyType = "Torritix.Enterprise.Client.Framework.Contract.ServiceProxy.ContractProxyManager, Torritix.Enterprise.Client.Framework.Contract.ServiceProxy";

        private static readonly ConditionalWeakTable<IAgent, ServiceCommandRouter> _Routers = new ConditionalWeakTable<IAgent, ServiceCommandRouter>();

        private static readonly Lazy<Func<Type, Type, IContract, Action<Type>, IContract>> _CreateProxy = new Lazy<Func<Type, Type, IContract, Action<Type>, IContract>>(() =>
        {
            MethodInfo createProxy = Type.GetType(ServiceProxyType, true).GetMethod("CreateProxy", new[] { typeof(Type), typeof(Type), typeof(IContract), typeof(Action<Type>) });
            return (Func<Type, Type, IContract, Action<Type>, IContract>)createProxy.CreateDelegate(typeof(Func<Type, Type, IContract, Action<Type>, IContract>));
        });

        private readonly IAgent _Agent;
        private readonly AgentSettings _Settings;

        private ServiceCommandRouter(IAgent agent)
        {
            _Agent = agent;
            _Settings = new AgentSettings(this);
        }

        public static ServiceCommandRouter For(IAgent agent) => _Routers.GetValue(agent, item => new ServiceCommandRouter(item));

        internal IEnumerable<IPluginHost> StartedPlugins => _Agent.PluginManager.FindPluginsByType(typeof(IPluginHost), PluginResolution.OnlyStarted).OfType<IPluginHost>();

        /// <summary>
        /// The started plugin publishing <paramref name="contractType"/>; the agent's settings for ISettings.
        /// </summary>
        public IContract FindCallee(Type contractType)
        {
            if (contractType == typeof(ISettings))
            {
                return _Settings;
            }

            return _Agent.PluginManager.FindPluginsByType(contractType, PluginResolution.OnlyStarted).OfType<IContract>().FirstOrDefault();
        }

        /// <summary>
        /// A proxy to the contract for the caller's contract, or null when no started plugin publishes it.
        /// </summary>
        public T Get<T>(Type callerContractType, bool activate = true) where T : IContract => (T)Get(typeof(T), callerContractType, activate);

        public IContract Get(Type contractType, Type callerContractType, bool activate = true)
        {
            IContract callee = FindCallee(contractType);
            return callee == null ? null : _CreateProxy.Value(contractType, callerContractType, callee, activate ? Activate : (Action<Type>)(type => { }));
        }

        private void Activate(Type contractType)
        {
            (FindCallee(contractType) as IPluginHost)?.Activate();
        }

        public object Execute(ClientInfo clientInfo, string contractName, string methodName, object[] args, AutoActivate autoActivate = AutoActivate.Plugin)
            => Execute(clientInfo, contractName, methodName, args, autoActivate, out _);

        /// <summary>
        /// As Execute, telling the return type the contract method declares.
        /// </summary>
        public object Execute(ClientInfo clientInfo, string contractName, string methodName, object[] args, AutoActivate autoActivate, out Type returnType)
        {
            Type contractType = ContractManager.GetContract(contractName) ?? throw new KeyNotFoundException($"Unknown contract \"{contractName}\"");
            IContract proxy = Get(contractType, null, autoActivate != AutoActivate.None)
                ?? throw new InvalidOperationException($"No running plugin publishes \"{contractName}\"");

            MethodInfo method = Enumerable.Repeat(contractType, 1).Concat(contractType.GetInterfaces())
                .SelectMany(type => type.GetMethods())
                .FirstOrDefault(item => item.Name == methodName && item.GetParameters().Length == args.Length && Fits(item.GetParameters(), args))
                ?? throw new MissingMethodException(contractName, methodName);

            returnType = method.ReturnType;
            ParameterInfo[] parameters = method.GetParameters();
            object[] arguments = args.Select((arg, i) => ConvertArgument(arg, parameters[i].ParameterType)).ToArray();
            using (RequestContext.CreateExternal(clientInfo))
            {
                try
                {
                    return method.Invoke(proxy, arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
            }
        }

        /// <summary>
        /// Tells every started plugin that takes <paramref name="eventId"/>.
        /// </summary>
        public void NotifyAll(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            foreach (IPluginHost plugin in StartedPlugins)
            {
                plugin.Notify(eventId, source, eventType, args);
            }

            new Agent.AgentPluginStorage(_Agent).GetEventManager().Notify(eventId, source, eventType, args);
        }

        /// <summary>
        /// Tells the started plugins that publish <paramref name="contract"/>.
        /// </summary>
        public void Notify(Type contract, Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            foreach (IPluginHost plugin in StartedPlugins.Where(contract.IsInstanceOfType))
            {
                plugin.Notify(eventId, source, eventType, args);
            }
        }

        private static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (args[i] != null && !type.IsInstanceOfType(args[i]) && !(args[i] is IConvertible && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An argument of another kind than its parameter (a long or a string for an int): give it its parameter's type.
        /// </summary>
        private static object ConvertArgument(object arg, Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg))
            {
                return arg;
            }

            return type.IsEnum ? Enum.ToObject(type, arg) : Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// What the router needs of a plugin it hosts.
    /// </summary>
    internal interface IPluginHost
    {
        Settings.PluginSettings Settings { get; }

        void Activate();

        void Notify(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args);
    }
}
