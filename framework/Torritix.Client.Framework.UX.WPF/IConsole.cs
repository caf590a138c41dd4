using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.UX.WPF
{
    /// <summary>
    /// The thick-client console as its plugins see it: logs, the plugin manager, console events and page navigation.
    /// </summary>
    public interface IConsole : ILogFactory, IPluginManagerExposer
    {
        IConsoleConfig ConsoleConfig { get; }

        /// <summary>
        /// The folder the console keeps its per-user data in.
        /// </summary>
        string ConsoleDataDirectory { get; }

        void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);

        void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);

        void RaiseEvent(string eventId, object sender, EventManagerArgs args);

        void ShowHomePage();

        void ShowPage(Type pageType);

        /// <summary>
        /// Shows the page of the page plugin with the given plugin id.
        /// </summary>
        void ShowPluginById(string pluginId);

        /// <summary>
        /// The product's registry key (the console config's registry path).
        /// </summary>
        string ProductRegKey => ConsoleConfig?.HkcuRegistryPath;

        /// <summary>
        /// Windows setup (OOBE) state of the session, where the console tracks it.
        /// </summary>
        Torritix.Client.Framework.Common.Sessions.IOobeDetection OobeDetection => null;
    }

    /// <summary>
    /// The console's configuration.
    /// </summary>
    public interface IConsoleConfig
    {
        Guid ConsoleUniqueGuid { get; }

        string ProductName { get; }

        /// <summary>
        /// The product's key under HKEY_CURRENT_USER.
        /// </summary>
        string HkcuRegistryPath { get; }
    }

    /// <summary>
    /// The console's configuration as the console program sets it.
    /// </summary>
    public class ConsoleConfig : IConsoleConfig
    {
        public ConsoleConfig()
        {
        }

        public ConsoleConfig(Guid consoleUniqueGuid, string productName, string companyName)
        {
            ConsoleUniqueGuid = consoleUniqueGuid;
            ProductName = productName;
            CompanyName = companyName;
        }

        public Guid ConsoleUniqueGuid { get; set; }

        public string ProductName { get; set; }

        public string CompanyName { get; set; }

        public string HkcuRegistryPath { get; set; }

        public Console.PluginLoaderType ConsolePluginLoaderType { get; set; }

        /// <summary>
        /// Plugin sources the console loads beside its own.
        /// </summary>
        public virtual List<Torritix.Client.Framework.Common.PluginSource.IPluginSource> CustomPluginSources { get; set; }
    }
}
