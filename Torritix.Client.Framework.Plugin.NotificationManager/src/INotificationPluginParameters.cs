/*
 * Bundles the shared services the notification plugin's parts receive: logging, the per-sid
 * operation queues, the operation and response caches, a running flag, the systray launcher,
 * notification details, and delegates that fetch other plugins and the caller context when invoked
 * rather than holding them. It extends IDisposable, so whoever creates it must dispose it.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System;

namespace BELVEDOR.NotificationPlugin
{

    interface INotificationPluginParameters : IDisposable
    {
        ILog Log { get; }
        OperationQueueBySid OperationQueueBySid { get; }
        IOperationCache OperationCache { get; }
        /// <summary>
        /// Turns a numeric session id into a sid string.
        /// </summary>
        Func<uint, string> GetSidForSessionIdFunc { get; }
        IResponseCache ResponseCache { get; }
        bool IsRunning { get; }
        /// <summary>
        /// Resolves a Guid to an INotificationResponse each time it is called.
        /// </summary>
        Func<Guid, INotificationResponse> GetPluginFunc { get; }
        Func<ISecureDataStorageAsync> GetStoragePluginFunc { get; }
        Func<IPreference> GetPreferencePluginFunc { get; }
        ISystrayLauncher SystrayLauncher { get; }
        Func<INotificationProtocolURI> GetNotificationProtocolUriPluginFunc { get; }
        Func<IAsyncDataAccessor<ICallerContext>> GetCallerContextFunc { get; }
        NotificationDetails NotificationDetails { get; }
    }

}
