using DT.Alerter.Storage;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Analytics.Common.Methods;
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// The Storage Alerter's run: one [AlertMethod] for the storage alert hands the drives' SMART samples to the
/// evaluators (newest sample first per drive) and returns the alerts they send.
/// </summary>
public partial class StorageAlerter
{
  private readonly object _evaluation = new();
  private Dictionary<ItemId, IOrderedEnumerable<CollectionSample<SmartDynamicInfo>>> _smartSamples = [];
  private List<AlertDatatypeItem<StorageAlert>> _alerts = [];

  public StorageAlerter(IAgent agent) : base("StorAlrt") { }

  [AlertDependencies]
  private record StorageAlertDependencies(IEnumerable<CollectionSample<SmartDynamicInfo>> SmartDynamicInfoData);

  [AlertMethod]
  private List<AlertDatatypeItem<StorageAlert>> EvaluateStorageAlerts(ItemId itemId, StorageAlertParameters parameters, StorageAlertDependencies dependencies, CancellationToken ct)
  {
    lock (_evaluation)
    {
      _smartSamples = dependencies.SmartDynamicInfoData.Where(s => itemId.IsAll || s.ItemId == itemId)
        .GroupBy(s => s.ItemId).ToDictionary(g => g.Key, g => g.OrderByDescending(s => s.Timestamp));
      _alerts = [];
      EvaluateSpinUpTime();
      return _alerts;
    }
  }

  private Dictionary<ItemId, IOrderedEnumerable<CollectionSample<T>>> GetCollectionSamples<T>() where T : class, Google.Protobuf.IMessage<T>, new()
    => (Dictionary<ItemId, IOrderedEnumerable<CollectionSample<T>>>)(object)_smartSamples;

  private void SendAlert(Alert alert, string message, ItemId itemId)
    => _alerts.Add(new AlertDatatypeItem<StorageAlert>(new StorageAlert { Alert = alert, Message = message }, itemId, DateTimeOffset.UtcNow));

  // Only solid-state drives report wear levelling.
  private static bool IsSSD(SmartDynamicInfo data) => data.WearLevelingCount != null;
}
