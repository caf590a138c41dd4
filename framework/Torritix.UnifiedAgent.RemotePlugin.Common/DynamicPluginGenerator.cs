using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.UnifiedAgent.DynamicObjectGenerator;
using Torritix.UnifiedAgent.RemotePlugin.Interfaces;

namespace Torritix.UnifiedAgent.RemotePlugin.Common
{
    /// <summary>
    /// Emits, for each plugin the agent's plugin management publishes, a [Plugin] class deriving from the plugin
    /// type of the host, with the constructor the host sets up.
    /// </summary>
    public abstract class DynamicPluginGenerator
    {
        private readonly IPluginManagement _pluginManagement;
        private readonly string _assemblyName;
        private readonly ILog _log;

        protected DynamicPluginGenerator(IPluginManager pluginManager, IPluginManagement pluginManagement, AgentDeets agentDeets, string regPathAppProduct, string agentDataDirectory, string assemblyName, ILog log)
        {
            PluginManager = pluginManager;
            _pluginManagement = pluginManagement;
            AgentDeets = agentDeets;
            RegPathAppProduct = regPathAppProduct;
            AgentDataDirectory = agentDataDirectory;
            _assemblyName = assemblyName;
            _log = log;
        }

        protected IPluginManager PluginManager { get; }

        protected AgentDeets AgentDeets { get; }

        protected string RegPathAppProduct { get; }

        protected string AgentDataDirectory { get; }

        protected abstract Type GetPluginType();

        protected abstract IClassBodyCreator SetupConstructor(IClassBodyCreator classBodyCreator, PublishedPluginInfo publishedPluginInfo);

        public List<Type> Generate()
        {
            var types = new List<Type>();
            ModuleBuilder module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(_assemblyName), AssemblyBuilderAccess.Run).DefineDynamicModule(_assemblyName);
            ConstructorInfo pluginAttribute = typeof(PluginAttribute).GetConstructor(new[] { typeof(string), typeof(string), typeof(PluginOrderGroupType) });
            foreach (PublishedPluginInfo info in _pluginManagement.PublishedPlugins)
            {
                TypeBuilder type = module.DefineType($"{_assemblyName}.Plugin{info.PluginId:N}", TypeAttributes.Public | TypeAttributes.Class, GetPluginType());
                type.SetCustomAttribute(new CustomAttributeBuilder(pluginAttribute, new object[] { info.PluginId.ToString("B"), info.Name, PluginOrderGroupType.Unspecified }));
                SetupConstructor(new ClassBodyCreator(type), info);
                types.Add(type.CreateType());
                _log?.Info($"DynamicPluginGenerator - plugin {info.Name} ({info.PluginId}) {info.FileVersion} generated");
            }

            return types;
        }
    }
}
