using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>The updates waiting to be installed for an application, and the catalog they came from.</summary>
    [DataContract]
    public class PendingInstallUpdatesData
    {
        public PendingInstallUpdatesData(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> pendingInstallUpdates, Uri catalogUri)
        {
            ApplicationInfo = applicationInfo;
            PendingInstallUpdates = pendingInstallUpdates;
            CatalogUri = catalogUri;
        }

        [DataMember]
        public ApplicationInfo ApplicationInfo { get; set; }

        [DataMember]
        public List<TorritixUpdatePackageInfo> PendingInstallUpdates { get; set; }

        [DataMember]
        public Uri CatalogUri { get; set; }
    }
}
