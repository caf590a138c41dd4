using Torritix.UnifiedAgent.RemotePlugin.Common;
using Torritix.Client.Framework.UX.WPF;
using System;
using Torritix.UnifiedAgent.Common;
using Torritix.Client.Framework.Interfaces;
using Microsoft;

namespace Torritix.UnifiedAgent.RemotePlugin.Client.Console
{
    /// <summary>
    /// Proxy base class whose constructor the generated dynamic plugin types call, passing the host
    /// console and the published file version.
    /// </summary>
    public class ConsoleDynamicPlugin : BaseDynamicPlugin, IConsoleStartStopPlugin, IConsolePlugin
    {
        private readonly IConsole _Console;
        public ConsoleDynamicPlugin(IConsole console, string fileVersion = "Not Set") : base(((IPluginManagerExposer)console).PluginManager,
            console.ConsoleDataDirectory,
            logId => console.CreateLog(logId),
            fileVersion)
        {
            // The plugin manager is dereferenced in the base constructor call before this check
            // runs, so a null console fails there first.
            Requires.NotNull(((IPluginManagerExposer)console).PluginManager, "PluginManager");
            Requires.NotNull(console, nameof(_Console));

            _Console = console;

            // Checks to see if Overridden(new) _UnifiedAgentConfig is an IUnifiedAgentConfig, if not throw an exception
            if (_Console.ConsoleConfig is not IUnifiedAgentConfig unifiedAgentConfig)
            {
                // Thrown for a null config as well, since a null never matches the pattern.
                throw new InvalidCastException("ConsoleConfig is null or not of type IUnifiedAgentConfig");
            }
            _UnifiedAgentConfig = unifiedAgentConfig;// Set UnifiedAgentConfig to _UnifiedAgentConfig so the config can be referenced in the DynamicPlugin.  Otherwise we will get a null reference exception.
        }
    }
}
