/*
 * Gives a plugin generator the console-specific parts of building a dynamic plugin type: the base
 * type to derive from and the constructor to emit. The emitted constructor takes one IConsole and
 * forwards it, with the published plugin's file version, to ConsoleDynamicPlugin's constructor.
 */
using System;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UnifiedAgent.DynamicObjectGenerator;
using System.Reflection;
using Torritix.UnifiedAgent.RemotePlugin.Common;
using Torritix.UnifiedAgent.RemotePlugin.Interfaces;

namespace Torritix.UnifiedAgent.RemotePlugin.Client.Console
{
    internal class DynamicConsolePluginGenerator : DynamicPluginGenerator
    {
        /// <summary>
        /// All arguments pass straight to the base generator, which also receives the fixed name
        /// "DebugDynamicAgentPlugin".
        /// </summary>
        public DynamicConsolePluginGenerator(IPluginManager pluginManager,
            AgentDeets agentDeets,
            string regPathAppProduct,
            string agentDataDirectory,
            IPluginManagement pluginManagement,
            ILog log) : base(pluginManager,
                pluginManagement,
                agentDeets,
                regPathAppProduct,
                agentDataDirectory,
                "DebugDynamicAgentPlugin",
                log)
        {
        }

        protected override Type GetPluginType()
        {
            // Must match the type whose constructor SetupConstructor calls below.
            return typeof(ConsoleDynamicPlugin);
        }

        protected override IClassBodyCreator SetupConstructor(IClassBodyCreator classBodyCreator,
            PublishedPluginInfo publishedPluginInfo)
        {
            // The version comes from publishedPluginInfo, so ConsoleDynamicPlugin's "Not Set"
            // default is not used by generated types.
            return classBodyCreator
                .CreateConstructor()
                .PublicConstructor()
                .HideBySignature()
                .AddParameter(typeof(IConsole), "console", ParameterAttributes.None, null)
                .Produce()
                .CallConstructor(typeof(ConsoleDynamicPlugin))
                    .PublicMethod()
                    .InstanceMethod()
                    .AddMethodParameterFromParameter(typeof(IConsole), "console")
                    .AddMethodParameterFromObject<string>(publishedPluginInfo.FileVersion)
                .Produce()
                .ReturnFromMethod()
                .Produce();
        }
    }
}
