using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

// Metadata of the Event Log collector's datatypes (029); ApplicationCrashEvent and ApplicationHangEvent stand in ApplicationEvents.cs.

public sealed partial class BsodEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{463d8884-1db0-4b00-85f1-f0cea33caecb}",
        nameof(BsodEvent), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class BsodEventList : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{e95e7ed8-beae-4f75-8dc4-370242e1298b}",
        nameof(BsodEventList), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class WERBsodEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{47efcdb7-1ab3-4e5e-a85b-030c6030ee82}",
        nameof(WERBsodEvent), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class DiagnosticPerformanceEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{2ab68f38-1d9f-48b2-bbf3-dcadb4ec6db0}",
        nameof(DiagnosticPerformanceEvent), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class UnexpectedShutdownEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{5ce4398c-91e2-4bee-a539-381a755d1237}",
        nameof(UnexpectedShutdownEvent), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class WiFiConnectEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{0c375f7b-1b64-400d-bfaf-62fe2d9184ca}",
        nameof(WiFiConnectEvent), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class WirelessSecurityEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{f292bc40-ef81-469d-876d-ee32c96896cf}",
        nameof(WirelessSecurityEvent), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class OsBootInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{398ff66a-f660-4056-b23c-d1d4c4a49762}",
        nameof(OsBootInfo), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class OsRestartShutdownInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{0c2aa542-9660-4d7d-9b7c-409c254f896e}",
        nameof(OsRestartShutdownInfo), CommodityType.System, "EventLogSchema.proto", CollectionTrigger.OnDemand, Volatility.High);
}

public sealed partial class OperatingSystemUptimeInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{a772c9f9-a422-400c-a319-b4e64b7f1dd2}",
        nameof(OperatingSystemUptimeInfo), CommodityType.System, "EventLogCollectorSchema.proto", CollectionTrigger.Event, Volatility.High);
}
