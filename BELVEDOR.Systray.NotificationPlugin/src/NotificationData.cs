using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;
using System;

namespace BELVEDOR.Systray.NotificationPlugin
{
    /// <summary>
    /// Struct to store value in dictionary attribute of class OpenNotifications
    /// </summary>
    public struct NotificationData
    {
        /// <summary>
        /// Gets Plugin Id of NotificationData
        /// </summary>
        public Guid PluginId { get; }

        /// <summary>
        /// Gets UXPopup value for NotificationData
        /// </summary>
        public IUXPopup UxPopup { get; }

        /// <summary>
        /// Initializes a new instance of the NotificationData struct.
        /// </summary>
        /// <param name="pluginId">Plugin Id</param>
        /// <param name="uxPopup">UX Popup Window</param>
        public NotificationData(Guid pluginId, IUXPopup uxPopup)
        {
            // Nothing is validated here; OpenNotifications.Add is the place that rejects an empty
            // plugin id or null popup before storing one.
            PluginId = pluginId;
            UxPopup = uxPopup;
        }
    }
}
