using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Notification;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// A plugin's way to other plugins' contracts and to notify them (PluginCommandRouter).
    /// </summary>
    public interface IPluginCommandRouter
    {
        TContract Get<TContract>() where TContract : IContract;

        void NotifyAll(Guid eventId, string eventType, IReadOnlyList<NotificationArgument> args);
    }
}
