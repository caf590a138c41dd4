using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins;

// Each pairs one battery's datatype with its item id and the time it was read.
public class BatteryStaticDataEx
{
    public ItemId ItemId { get; init; }
    public DateTimeOffset CollectionTime { get; init; }
    public BatteryStaticData Info { get; init; }
}

public class BatteryDynamicDataEx
{
    public ItemId ItemId { get; init; }
    public DateTimeOffset CollectionTime { get; init; }
    public BatteryDynamicData Info { get; init; }
}

public class BatteryAnalyticsDataEx
{
    public ItemId ItemId { get; init; }
    public DateTimeOffset CollectionTime { get; init; }
    public BatteryAnalyticsData Info { get; init; }
}
