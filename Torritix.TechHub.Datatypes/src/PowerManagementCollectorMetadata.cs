using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class EppPowerData : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{2f6c8a13-5d4e-4b79-9e20-7a1c3d5f8b64}",
        nameof(EppPowerData), CommodityType.Power, "PowerManagementCollectorSchema.proto", CollectionTrigger.OnDemand);
}

public sealed partial class EffectivePowerModeEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{8d3b1e75-2a6f-4c94-b7e1-5f9a0c2d4e87}",
        nameof(EffectivePowerModeEvent), CommodityType.Power, "PowerManagementCollectorSchema.proto", CollectionTrigger.Event);
}

public sealed partial class ModernStandbySupportStatus : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{4e7a9c26-1b8d-4f53-a6c0-3d2e5b7f9a18}",
        nameof(ModernStandbySupportStatus), CommodityType.Power, "PowerManagementCollectorSchema.proto", CollectionTrigger.Startup);
}

public sealed partial class SuspendResumeEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = CollectedDatatype.Create("{9a5f2d38-7c1e-4b06-8d49-6e3b1a7c5f92}",
        nameof(SuspendResumeEvent), CommodityType.Power, "PowerManagementCollectorSchema.proto", CollectionTrigger.Event);
}
