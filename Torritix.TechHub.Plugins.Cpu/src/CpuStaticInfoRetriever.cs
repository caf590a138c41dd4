using System.Collections.Generic;
using System.Linq;
using System;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins
{
    public interface ICpuStaticInfoRetriever
    {
        List<CollectionDatatypeItem<CpuStaticInfo>> GetCpuInformation();
    }

    /// <summary>CpuStaticInfo per processor socket from WMI Win32_Processor, item "Cpu_&lt;n&gt;" from its DeviceID.</summary>
    public class CpuStaticInfoRetriever : ICpuStaticInfoRetriever
    {
        private readonly IDtpLog _log;
        private readonly ICommonPlatformServices _cps;

        public CpuStaticInfoRetriever(IDtpLog log, ICommonPlatformServices cps)
        {
            _log = log;
            _cps = cps;
        }

        public List<CollectionDatatypeItem<CpuStaticInfo>> GetCpuInformation()
        {
            var now = DateTimeOffset.UtcNow;
            using var processors = new SmarterWmiHelper2(@"root\cimv2", "Win32_Processor").Get();
            return processors.Select(p => new CollectionDatatypeItem<CpuStaticInfo>(new CpuStaticInfo
            {
                Manufacturer = p.GetValueOrDefault<string>("Manufacturer")?.Trim(),
                Name = p.GetValueOrDefault<string>("Name")?.Trim(),
                SocketDesignation = p.GetValueOrDefault<string>("SocketDesignation"),
                ProcessorId = p.GetValueOrDefault<string>("ProcessorId"),
                Description = p.GetValueOrDefault<string>("Description"),
                MaxClockSpeedMHz = p.GetValueOrDefault<uint>("MaxClockSpeed"),
                NumberOfCores = p.GetValueOrDefault<uint>("NumberOfCores"),
                NumberOfEnabledCores = p.GetValueOrDefault<uint>("NumberOfEnabledCore"),
                NumberOfLogicalProcessors = p.GetValueOrDefault<uint>("NumberOfLogicalProcessors"),
                Level2CacheSizeInKb = p.GetValueOrDefault<uint>("L2CacheSize"),
                Level3CacheSizeInKb = p.GetValueOrDefault<uint>("L3CacheSize")
            }, new ItemId(CpuCollector.TranslateCpuId(p.GetValueOrDefault<string>("DeviceID"))), now)).ToList();
        }
    }
}
