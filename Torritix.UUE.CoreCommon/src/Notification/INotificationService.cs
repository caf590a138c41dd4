/*
 * Declares plugin setup from a console and log, plus access to the notification service object.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.UUE.CoreInterfaces;

namespace Torritix.UUE.CoreCommon.Notification;

public interface INotificationService
{
    void InitializePlugin(IConsole console, ILog _log);
    ITitanNotification GetTitanNotificationService();
}
