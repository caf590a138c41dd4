/*
 * Finds the ITitanNotification plugin through the console's plugin manager and tracks whether that
 * plugin is usable. InitializePlugin stores the console and log in static fields and starts a
 * background lookup. Once the plugin is found, the service subscribes to the plugin's condition
 * changes and reads the current condition, and that read sets a static usable flag.
 * GetTitanNotificationService returns the plugin only while the flag is true and calls
 * InitializePlugin again otherwise. Because the plugin, flag, console and log are static, all
 * instances share them.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreInterfaces;
using Microsoft.VisualStudio.Threading;

namespace Torritix.UUE.CoreCommon.Notification;

public class NotificationService : INotificationService
{
    private static IConsole _console;
    private static ILog _log;
    private static bool _titanNotificationServicePluginUsable;
    private static ITitanNotification _titanNotificationService;
    private readonly object _pluginConditionLock = new object();

    [ExcludeFromCodeCoverage]
    private void NotificationCondition_PluginConditionChangeHandler(object sender, EventArgs e)
    {
        GetTitanNotificationCondition();
    }

    private void GetTitanNotificationCondition()
    {
        // JoinableTaskFactory.Run blocks the calling thread until the async condition query
        // completes, so the flag is updated before this method returns.
        new JoinableTaskFactory(new JoinableTaskContext()).Run(async () =>
        {
            var condition = await (_titanNotificationService as IFrameworkPluginConditionNotification)?.CurrentConditionAsync();
            lock (_pluginConditionLock)
            {
                // An error condition clears the flag and a running condition sets it. Any other
                // condition type leaves the flag as it was.
                switch (condition)
                {
                    case PluginErrorCondition _:
                        _log?.Info($"GetTitanNotificationCondition - Plugin is in an error condition");
                        _titanNotificationServicePluginUsable = false;
                        break;

                    case PluginRunningCondition _:
                        _log?.Info($"GetTitanNotificationCondition - Plugin is in a running condition");
                        _titanNotificationServicePluginUsable = true;
                        break;
                }
            }
        });
    }

    public ITitanNotification GetTitanNotificationService()
    {
        if (!_titanNotificationServicePluginUsable)
        {
            // The lookup runs on Task.Run, so the flag is usually still false right after this
            // call. Early requests therefore get null until the background lookup and the
            // condition read have finished.
            InitializePlugin(_console, _log);
            if (!_titanNotificationServicePluginUsable)
            {
                return null;
            }
        }

        return _titanNotificationService;
    }

    public void InitializePlugin(IConsole console, ILog log)
    {
        _console = console;
        _log = log;
        // Once the plugin has been found, later calls only refresh the console and log. If the
        // lookup found nothing, the next call searches again.
        if (_titanNotificationService != null)
        {
            return;
        }

        Task.Run(() =>
        {
            _titanNotificationService = ((IPluginManagerExposer)_console)?.PluginManager.FindPluginByType<ITitanNotification>();
            // A plugin that does not expose condition notifications stops here with the flag left
            // false, so GetTitanNotificationService keeps returning null for it.
            if (_titanNotificationService as IFrameworkPluginConditionNotification is not IFrameworkPluginConditionNotification notification)
            {
                return;
            }

            // Subscribe to the PluginConditionChangeHandler
            notification.PluginConditionChangeHandler += NotificationCondition_PluginConditionChangeHandler;
            // The condition is read at once so the flag is set without waiting for the first
            // change event.
            GetTitanNotificationCondition();
        });

        return;
    }
}
