/*
 * Declares the dependencies handed to the notification plugin: console, log, dispatcher wrapper, a
 * startup cancellation source and the two custom plugin containers.
 */
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface ISystrayNotificationPluginParameters
    {
        IConsole Console { get; }

        ILog Log { get; }

        IDispatcherWrapper DispatcherWrapper { get; }

        /// <summary>
        /// Exposes the source rather than only a token, so holders can both observe cancellation
        /// and trigger it.
        /// </summary>
        CancellationTokenSource StartupCancellationTokenSource { get; }

        #region Custom Notification and Popup Plugins

        ICustomNotificationPluginContainer CustomNotificationPluginContainer { get; }

        ICustomPopupPluginContainer CustomPopupPluginContainer { get; }
        #endregion
    }
}
