using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace RalveZa.DthProxy.Plugin.DtpProxy
{
    /// <summary>
    /// Holds the fixed platform metadata used to answer interval and dependency queries per
    /// datatype type.
    /// </summary>
    internal class DtpMetaData
    {
        // setup a dictionary from the Collection type to its minimum collection interval
        private readonly Dictionary<Type, TimeSpan> minCollectionIntervals;

        // these are static analytics metadata that are passed to the API layer.
        private readonly List<IMetadataProvider<AnalysisDatatypeMetadata>> analyticsProviders = new()
        {
            new BatterySessionAnalysis(),
            new CpuAnalysis(),
            new OsSystemPerfAnalysis(),
            new MemoryAnalysis(),
            new PhysicalDiskAnalysis(),
        };

        // setup a dictionary from the analytics types to the list of collection types it depends on
        private readonly Dictionary<Type, List<Type>> analyticsDependencies;

        // these are static collection metadata that are compared to the received metadata for drift detection
        // every dtp collection type must be listed here.
        private readonly List<IMetadataProvider<CollectionDatatypeMetadata>> collectionProviders = new()
        {
            new CpuDynamicData(),
            new ThermalInfo(),
            new MemoryDynamicInfo(),
            new PhysicalDiskDynamicInfo(),
            new SmartDynamicInfo(),
            new SmartNvmeInfo(),
            new NvidiaGraphicDynamicInfo(),
            new AmdGraphicDynamicInfo(),
            new SystemInformation(),
            new OperatingSystemInfo(),
            new MemoryStaticInfo(),
            new PhysicalDiskStaticInfo(),
            new BatteryStaticData(),
            new CpuThermalData(),
            new ProcessInformation(),
            new ProcessInformationSet(),
            new PowerSource(),
            new ServiceStatus(),
            new OSSystemPerf(),
        };
        
        /// <summary>
        /// Both dictionaries are built once here; a type added to a provider list only becomes
        /// queryable through this step.
        /// </summary>
        public DtpMetaData()
        {
            // create the min collection intervals dictionary
            minCollectionIntervals = collectionProviders.ToDictionary(provider => provider.GetType(),
                    provider => provider.Metadata.ShortestCollectionInterval);

            // create the analytics dependency dictionary
            analyticsDependencies = new();
            // Every analytics provider gets an entry, even if no rule qualifies, so a lookup for a
            // listed analysis returns an empty list instead of throwing.
            foreach (var provider in analyticsProviders)
            {
                List<Type> dependencies = new();
                foreach (var dependencyRule in provider.Metadata.DependencyRules)
                {
                    // Only rules retrieving the newest or next value count as dependencies; other
                    // retrieval options are left out.
                    if (dependencyRule.RetrievalOptions == RetrievalOptions.NewestAndNext)
                    {
                        dependencies.Add(dependencyRule.DatatypeType);
                    }
                }
                // Add throws on a repeated provider type, so each analysis may appear only once in
                // the list.
                analyticsDependencies.Add(provider.GetType(), dependencies);
            }
        }

        /// <summary>
        /// Throws for any type that is not a listed analytics provider, including collection types.
        /// </summary>
        public List<Type> GetAnalyticsDependencies(Type datatypeType)
        {
            if(!analyticsDependencies.ContainsKey(datatypeType))
            {
                throw new Exception($"Cannot find dependencies for {datatypeType}");
            }

            return analyticsDependencies[datatypeType];
        }

        /// <summary>
        /// Throws for types not in the collection provider list, including analysis types.
        /// </summary>
        public TimeSpan GetMinDataCollectionInterval(Type datatypeType)
        {
            if (!minCollectionIntervals.ContainsKey(datatypeType))
            {
                throw new Exception($"Cannot find min collection interval for {datatypeType}");
            }

            return minCollectionIntervals[datatypeType];
        }
    }
}
