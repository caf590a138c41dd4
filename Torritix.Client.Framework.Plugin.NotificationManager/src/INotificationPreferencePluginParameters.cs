/*
 * A narrower parameter set carrying only logging, sid lookup by session id, preference plugin
 * access and caller context, with the same shapes as in INotificationPluginParameters.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Interfaces;
using BELVEDOR.Manager.Interfaces;
using System;

namespace BELVEDOR.NotificationPlugin
{

    interface INotificationPreferencePluginParameters
    {
        ILog Log { get; }

        Func<uint, string> GetSidForSessionIdFunc { get; }
        Func<IPreference> GetPreferencePluginFunc { get; }
        Func<IAsyncDataAccessor<ICallerContext>> GetCallerContextFunc { get; }
    }

}
