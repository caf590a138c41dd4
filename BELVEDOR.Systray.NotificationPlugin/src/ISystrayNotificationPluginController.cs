/*
 * Declares a disposable contract exposing a startup cancellation token, an availability check and
 * an event that reports PluginCondition changes.
 */
using System;
using System.Threading;
using Torritix.Client.Framework.Common.PluginConditions;

namespace BELVEDOR.Systray.NotificationPlugin
{
    internal interface ISystrayNotificationPluginController : IDisposable
    {
        CancellationToken StartupCancellationToken { get; }

        bool IsNotificationPluginAvailable();

        event EventHandler<PluginCondition> NotificationPluginConditionEvent;
    }
}
