using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// A contract a plugin publishes through the command router.
    /// </summary>
    public interface IContract
    {
        void OnUserAction(ActionInfo actionInfo);

        PluginStateInfo GetPluginState();
    }

    /// <summary>
    /// Runs a contract method by name for a client.
    /// </summary>
    public interface ICommandRouter
    {
        object Execute(ClientInfo clientInfo, string contractName, string methodName, object[] args);
    }

    /// <summary>
    /// Who calls through the command router.
    /// </summary>
    public class ClientInfo
    {
        public ClientInfo(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public Version Version { get; }
    }

    public class Result
    {
    }

    public class SuccessResult : Result
    {
    }

    public class FailResult : Result
    {
        public FailResult(FailCode failCode, DisplayableValue<string> reason = null)
        {
            FailCode = failCode;
            Reason = reason;
        }

        public FailCode FailCode { get; }

        public DisplayableValue<string> Reason { get; }
    }

    /// <summary>
    /// Finds contract interfaces by name among the loaded assemblies.
    /// </summary>
    public static class ContractManager
    {
        public static Type GetContract(string contractName)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(GetTypes)
                .FirstOrDefault(type => type.IsInterface && type.Name == contractName && typeof(IContract).IsAssignableFrom(type) && type != typeof(IContract));
        }

        /// <summary>
        /// The contract a plugin publishes: the first interface it implements that derives from IContract.
        /// </summary>
        public static Type GetImplementedContract(object plugin) => GetImplementedContract(plugin.GetType());

        public static Type GetImplementedContract(Type pluginType)
        {
            return pluginType.GetInterfaces().FirstOrDefault(type => type != typeof(IContract) && typeof(IContract).IsAssignableFrom(type));
        }

        private static IEnumerable<Type> GetTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (Exception)
            {
                return Enumerable.Empty<Type>();
            }
        }
    }
}
