using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Datatypes;

public sealed partial class ProcessInformationSet : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = new(new("{b3e8d5a1-6f27-4c94-8e0b-1d5a7c3f9e62}"), "ProcessInformationSet", CommonValues.Version1,
        CommodityType.System, "ProcessInformationSchema.proto", DatatypeState.Active, CollectionTrigger.Periodic, Volatility.High,
        TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(1)) { Description = "Resource use of the running processes" };
}

public sealed partial class ApplicationCrashEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = new(new("{4c9a2e70-d81b-4f3e-a6c5-7b0e9d2f1a38}"), "ApplicationCrashEvent", CommonValues.Version1,
        CommodityType.System, "EventLogSchema.proto", DatatypeState.Active, CollectionTrigger.OnDemand, Volatility.High,
        TimeSpan.Zero, TimeSpan.Zero) { Description = "An application crashed" };
}

public sealed partial class ApplicationHangEvent : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = new(new("{e7d14b3c-95a2-4e60-b8f1-2c6a0d4e7b95}"), "ApplicationHangEvent", CommonValues.Version1,
        CommodityType.System, "EventLogSchema.proto", DatatypeState.Active, CollectionTrigger.OnDemand, Volatility.High,
        TimeSpan.Zero, TimeSpan.Zero) { Description = "An application stopped responding" };
}

public sealed partial class ForegroundApplicationInfo : IMetadataProvider<CollectionDatatypeMetadata>
{
    public CollectionDatatypeMetadata Metadata { get; } = new(new("{1f6b8c2d-3a74-4d09-9e5b-c8a2f7e3d410}"), "ForegroundApplicationInfo", CommonValues.Version1,
        CommodityType.System, "ForegroundApplicationSchema.proto", DatatypeState.Active, CollectionTrigger.Periodic, Volatility.High,
        TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(1)) { Description = "The applications in the foreground and for how long" };
}
