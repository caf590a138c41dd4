/*
 * Declares a container contract for custom popup plugins: adding one, looking one up by Guid, and
 * returning all of them as a List.
 */
using System;
using System.Collections.Generic;
using BELVEDOR.Systray.Interfaces;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface ICustomPopupPluginContainer
    {
        void AddCustomPopupPlugin(ICustomPopupPlugin customPopupPlugin);

        ICustomPopupPlugin GetCustomPopupPlugin(Guid pluginGuid);

        List<ICustomPopupPlugin> GetAllPlugins();
    }
}
