using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

// Metadata of the battery, fan, thermal, charger and BIOS log datatypes the collection manager (102) restricts (the
// cable datatype is the analytics datatypes' CableInfo).

public sealed partial class BatteryDynamicData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{4a7c2e91-8b3d-4f05-a6e2-1c9d7b5f3e80}",
        nameof(BatteryDynamicData), CommodityType.Battery, "BatteryDataSchema.proto", CollectionTrigger.Periodic, Volatility.High);
}

public sealed partial class BatteryAnalyticsData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{b81e5d3c-2f67-4a90-9c14-7e0a6d2b8f53}",
        nameof(BatteryAnalyticsData), CommodityType.Battery, "BatteryDataSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class FanData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{2d9f6b14-7c3e-4e58-8a01-5b4c9e7d2f36}",
        nameof(FanData), CommodityType.Thermal, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Periodic, Volatility.High);
}

public sealed partial class ChargerDynamicInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{c47d1a93-5e26-4f80-a3b7-8e9c2d0f6a15}",
        nameof(ChargerDynamicInfo), CommodityType.Power, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Periodic, Volatility.High);
}

public sealed partial class ChargerStaticInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{3f8b6e25-9d41-4a73-b2c0-5a7e1f9d4c68}",
        nameof(ChargerStaticInfo), CommodityType.Power, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class BiosLedBiosLog : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{e15c7a38-4b92-4d06-9f3e-2c8b6a0d7e49}",
        nameof(BiosLedBiosLog), CommodityType.System, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class PowerBiosLog : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{7a4d9e16-2c58-4f3b-8d71-b0e5f2a9c634}",
        nameof(PowerBiosLog), CommodityType.System, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class ProgressBiosLog : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{0c6f3b82-8e47-4a19-a5d2-6f1b9c3e7d05}",
        nameof(ProgressBiosLog), CommodityType.System, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class ThermalBiosLog : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{d28e5c71-6a93-4b40-9e7f-3d0a8b5c1f62}",
        nameof(ThermalBiosLog), CommodityType.System, "CollectionRestrictedDatatypesSchema.proto", CollectionTrigger.Startup);
}
