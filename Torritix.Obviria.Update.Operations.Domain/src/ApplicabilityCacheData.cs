/*
 * Carries one applicability result as stored in an ApplicabilityCache: the result lists for each
 * catalog type, plus the catalog source, catalog hash and delay setting used to judge whether the
 * result is still valid. Every setter is protected, so values are set only through the constructor
 * or a subclass.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.Update.Plugin;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class ApplicabilityCacheData
    {
        public List<TorritixUpdatePackageInfo> TorritixUpdatePackageInfoList { get; protected set; }
        public PluginManager LocalPluginManager { get; protected set; }
        public Dictionary<Guid, ComponentRequestInfo> ComponentRequestInfoDictionary { get; protected set; }
        public List<TorritixUpdatePackageInfo> UpToDateTorritixUpdatePackageInfoList { get; protected set; }
        public List<TorritixUpdatePackageInfo> FailedTorritixUpdatePackageInfoList { get; protected set; }

        public List<IsvDevice> IsvDevicesList { get; protected set; }

        public string CatalogSource { get; protected set; }
        public byte[] CatalogHash { get; protected set; }
        public bool IsBKCCompliant { get; protected set; } = false;

        public string DelayDays { get; protected set; }

        /// <summary>
        /// No argument is checked here, and any may be null. ApplicabilityCache.SetData later
        /// requires the package list for Pdk caches and the device list for Isv caches. A null
        /// catalog source, hash or delay value makes IsEmptyExpiredOrDirty skip that comparison.
        /// </summary>
        public ApplicabilityCacheData(List<TorritixUpdatePackageInfo> torritixUpdatePackageInfoList, 
            PluginManager localPluginManager, 
            Dictionary<Guid, ComponentRequestInfo> componentRequestInfoDictionary, 
            List<TorritixUpdatePackageInfo> upToDatTorritixUpdatePackageInfoList, 
            List<TorritixUpdatePackageInfo> failedTorritixUpdatePackageInfoList, 
            List<IsvDevice> isvDevicesList,
            string catalogSource = null,
            byte[] catalogHash = null,
            bool isBKCCompliant = false, 
            string delayDays = null 
        )
        {
            TorritixUpdatePackageInfoList = torritixUpdatePackageInfoList;
            LocalPluginManager = localPluginManager;
            ComponentRequestInfoDictionary = componentRequestInfoDictionary;
            UpToDateTorritixUpdatePackageInfoList = upToDatTorritixUpdatePackageInfoList;
            FailedTorritixUpdatePackageInfoList = failedTorritixUpdatePackageInfoList;
            IsvDevicesList = isvDevicesList;
            CatalogSource = catalogSource;
            // The array reference is stored as given, so if the caller later changes its contents,
            // the stored hash changes too.
            CatalogHash = catalogHash;
            IsBKCCompliant = isBKCCompliant;
            DelayDays = delayDays;
        }
    }
}
