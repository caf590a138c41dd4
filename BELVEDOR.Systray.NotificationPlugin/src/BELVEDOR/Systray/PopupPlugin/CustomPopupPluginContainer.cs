/*
 * Keeps a thread-safe registry of popup plugins, keyed by the GUID that the console's plugin
 * manager reports for each plugin. To register a plugin, the code asks the plugin manager for the
 * plugin's info and parses its Id as a GUID. A plugin with no info, or with an Id that is already
 * registered, is refused with an error log instead of an exception. Lookups return the plugin for
 * a GUID or null, and the whole set can be read as a list.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using BELVEDOR.Systray.Interfaces;
using BELVEDOR.Systray.NotificationPlugin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BELVEDOR.Systray.PopupPlugin
{
    // CustomPopupPluginContainer Class
    internal class CustomPopupPluginContainer : ICustomPopupPluginContainer
    {
        private readonly IConsole _console;
        private readonly ILog _log;
        /// <summary>
        /// Keyed by the parsed plugin Id; the concurrent dictionary lets registration and lookup
        /// run on different threads.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ICustomPopupPlugin> _customPopupPlugins = new ConcurrentDictionary<Guid, ICustomPopupPlugin>();

        // CustomPopupPluginContainer Constructor
        public CustomPopupPluginContainer(IConsole console, ILog log)
        {
            Requires.NotNull(console, nameof(console));
            Requires.NotNull(log, nameof(log));
            _console = console;
            _log = log;
        }

        /// <summary>
        /// Add Custom Popup Plugin
        /// </summary>
        /// <param name="customPopupPlugin"></param>
        public void AddCustomPopupPlugin(ICustomPopupPlugin customPopupPlugin)
        {
            _log.Info("AddCustomPopupPlugin started");
            var plugInInfo = _console.PluginManager.GetPluginInfo(customPopupPlugin);
            if (plugInInfo == null)
            {
                _log.Error($"PluginInfo not found for {customPopupPlugin}");
                return;
            }
            // Guid.Parse throws FormatException when the reported Id is not GUID text, so such a
            // plugin ends registration with an exception rather than a log entry.
            if (_customPopupPlugins.ContainsKey(Guid.Parse(plugInInfo.Id)))
            {
                _log.Error("Already contains the custom Popup plugin: " + plugInInfo.Id);
                return;
            }
            // TryAdd never overwrites: if the same key was added after the check above, the plugin
            // registered first stays in place.
            _customPopupPlugins.TryAdd(Guid.Parse(plugInInfo.Id), customPopupPlugin);
            _log.Info($"Added plugin {plugInInfo.Id} {nameof(_customPopupPlugins)} list");
        }

        /// <summary>
        /// Get Custom Popup Plugin
        /// </summary>
        /// <param name="pluginGuid"></param>
        /// <returns></returns>
        public ICustomPopupPlugin GetCustomPopupPlugin(Guid pluginGuid)
        {
            _log.Info("GetCustomPopupPlugin started");
            var customPopupPlugin = _customPopupPlugins.TryGetValue(pluginGuid, out ICustomPopupPlugin plugin) ? plugin : null;
            if (customPopupPlugin == null)
            {
                _log.Error($"{pluginGuid} is not found");
            }
            return customPopupPlugin;
        }

        /// <summary>
        /// Get All Plugins
        /// </summary>
        /// <returns></returns>
        public List<ICustomPopupPlugin> GetAllPlugins()
        {
            // Builds a new list from the dictionary's values; enumerating a ConcurrentDictionary
            // does not throw on concurrent changes, and the order is unspecified.
            return _customPopupPlugins.Select(plugin => plugin.Value).ToList();
        }
    }
}
