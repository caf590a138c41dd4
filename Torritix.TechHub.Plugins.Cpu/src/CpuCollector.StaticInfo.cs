/*
 * Serves CpuStaticInfo from the items built by _staticRetriever, returning all of them or only
 * those whose ItemId equals the requested one.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Datatypes;
using System;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Newtonsoft.Json;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Exceptions;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Methods and logic for CPU static information
    /// </summary>
    public partial class CpuCollector
    {
        [CollectionMethodAttribute]
        private List<CollectionDatatypeItem<CpuStaticInfo>> CollectStaticInfo(ItemId itemId, CancellationToken _)
        {
            // The retriever is queried on every call; an "all" request returns its list unchanged.
            var staticItems = _staticRetriever.GetCpuInformation();
            if (itemId.IsAll)
            {
                return staticItems;
            }

            var matchedItems = staticItems.Where(item => item.ItemId == itemId);
            // A specific id without a match throws, while an "all" request may still return an
            // empty list.
            if (!matchedItems.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"ItemId {itemId} is not found");
            }

            return matchedItems.ToList();
        }
    }
}
