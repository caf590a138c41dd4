using System;
using System.Collections.Generic;
using Serialize.Linq.Nodes;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Enterprise.Client.Framework.Contract.DtpAdapter
{
    public interface IDtpCallback
    {
        void ReceiveSubscriptionData(List<StampedDatatypeItem> items);
    }

    public interface IDtpAdapter : IContract
    {
        bool IsDtpReady();
        bool IsDtpInstalled();
        bool RequestPeriodicCollections(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs);
        List<StampedDatatypeItem> RetrievePeriodicCollectionData(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime);
        void CancelPeriodicRequests(Guid appId, List<Type> datatypeTypes);
        bool RequestPeriodicCollectionsForAnalytics(Guid appId, List<Type> datatypeTypes, TimeSpan requestDuration, uint intervalInSecs);
        List<StampedDatatypeItem> RetrieveAnalytics(Type datatypeTypes, DateTimeOffset fromTime, DateTimeOffset toTime);
        void CancelPeriodicRequestsForAnalytics(Guid appId, List<Type> datatypeTypes);
        List<StampedDatatypeItem> CollectData(Type datatypeTypes);
        bool Subscribe(Guid appId, Type pluginType, List<Type> datatypeTypes);
        bool Unsubscribe(Guid appId, List<Type> datatypeTypes);
    }

    public class StampedDatatypeItem
    {
    }
}
