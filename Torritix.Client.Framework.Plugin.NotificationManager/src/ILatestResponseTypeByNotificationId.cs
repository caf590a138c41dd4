/*
 * In-memory contract mapping notification ids to a latest response type for one scope; lookup
 * returns a nullable value, and RestoreFromStorage reloads entries from a supplied dictionary.
 */
using BELVEDOR.Manager.Interfaces;
using System;
using System.Collections.Generic;

namespace BELVEDOR.NotificationPlugin
{

    interface ILatestResponseTypeByNotificationId
    {
        bool AddOrUpdate(Guid notificationId, LatestResponseType latestResponseType);
        void Remove(Guid notificationId);
        LatestResponseType? GetLatestResponseType(Guid notificationId);
        void RestoreFromStorage(Dictionary<Guid, LatestResponseType> dictionary);
    }

}
