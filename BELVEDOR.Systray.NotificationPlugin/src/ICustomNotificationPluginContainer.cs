/*
 * Declares a container contract that accepts custom notification plugins and returns one looked up
 * by a plugin Guid.
 */
using System;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface ICustomNotificationPluginContainer
    {
        void AddCustomNotificationPlugin(ICustomNotificationPlugin customNotificationPlugin);

        ICustomNotificationPlugin GetCustomNotificationPlugin(Guid pluginGuid);
    }
}
