/*
 * Keeps a thread-safe registry of notification plugins, keyed by the GUID that the console's
 * plugin manager reports for each one. Adding a plugin resolves its info and parses the Id as a
 * GUID. A plugin with no info, or with an Id that is already present, is logged and skipped.
 * Lookup by GUID returns the plugin or null, after first rejecting the empty GUID.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using BELVEDOR.Systray.Interfaces;
using System;
using System.Collections.Concurrent;

namespace BELVEDOR.Systray.NotificationPlugin
{
    // CustomNotificationPluginContainer Class
    internal class CustomNotificationPluginContainer : ICustomNotificationPluginContainer
    {
        private readonly IConsole _console;
        private readonly ILog _log;
        /// <summary>
        /// Entries are only ever added here, never removed, so a registered plugin stays resolvable
        /// for the container's lifetime.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ICustomNotificationPlugin> _customNotificationPlugins = new ConcurrentDictionary<Guid, ICustomNotificationPlugin>();

        // CustomNotificationPluginContainer Constructor
        public CustomNotificationPluginContainer(IConsole console, ILog log)
        {
            Requires.NotNull(console, nameof(console));
            Requires.NotNull(log, nameof(log));
            _console = console;
            _log = log;
        }

        /// <summary>
        /// Add Custom Notification Plugin
        /// </summary>
        /// <param name="customNotificationPlugin"></param>
        public void AddCustomNotificationPlugin(ICustomNotificationPlugin customNotificationPlugin)
        {
            _log.Info("AddCustomNotificationPlugin started");
            var plugInInfo = _console.PluginManager.GetPluginInfo(customNotificationPlugin);
            if (plugInInfo == null)
            {
                _log.Error($"PluginInfo not found for {customNotificationPlugin}");
                return;
            }
            // Guid.Parse throws FormatException when the Id is not GUID text, so that case reaches
            // the caller as an exception instead of a log entry.
            if (_customNotificationPlugins.ContainsKey(Guid.Parse(plugInInfo.Id)))
            {
                _log.Error("Already contains the custom notification plugin: " + plugInInfo.Id);
                return;
            }
            // TryAdd keeps any entry added between the check above and this call, rather than
            // replacing it.
            _customNotificationPlugins.TryAdd(Guid.Parse(plugInInfo.Id), customNotificationPlugin);
            _log.Info($"Added plugin {plugInInfo.Id} {nameof(_customNotificationPlugins)} list");
        }

        /// <summary>
        /// Get Custom Notification Plugin
        /// </summary>
        /// <param name="pluginGuid"></param>
        /// <returns></returns>
        public ICustomNotificationPlugin GetCustomNotificationPlugin(Guid pluginGuid)
        {
            // Guid.Empty is refused up front, so a caller passing an unset id gets an exception
            // instead of a not-found null.
            Requires.NotDefault(pluginGuid, nameof(GetCustomNotificationPlugin) +  ", pluginGuid cannot be Default");
            _log.Info("GetCustomNotificationPlugin started");
            var customNotificationPlugin = _customNotificationPlugins.TryGetValue(pluginGuid, out ICustomNotificationPlugin plugin) ? plugin : null;
            if (customNotificationPlugin == null)
            {
                _log.Error($"{pluginGuid} is not found");
            }
            return customNotificationPlugin;
        }
    }
}
