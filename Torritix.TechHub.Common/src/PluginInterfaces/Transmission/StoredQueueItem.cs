using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager.FileData;

/// <summary>A transmission queue entry read back from the store: when it is due and its data unit.</summary>
public sealed record StoredQueueItem(DateTimeOffset ActionTime, TransmissionDataUnit DataUnit);
