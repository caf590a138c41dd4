/*
 * Filters each drive's ordered SMART samples by their first sample and sends one spin-up-time
 * alert per matching drive.
 */
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using System.Globalization;
using System.Linq;

namespace Torritix.TechHub.Plugins;

[DtpPlugin("{349842b8-0c8f-4bdd-aee7-5c4395a47786}", "Storage Alerter", Description = "Storage Alerter")]
public partial class StorageAlerter : BaseAlerterPlugin
{
  /// <summary>
  /// Alerts on non-SSD drives whose spin up time has reached its threshold.
  /// </summary>
  void EvaluateSpinUpTime()
  {
    foreach (KeyValuePair<ItemId, IOrderedEnumerable<CollectionSample<SmartDynamicInfo>>> kvp in GetCollectionSamples<SmartDynamicInfo>().Where(kvp =>
    {
      SmartDynamicInfo data = kvp.Value.First().Data;

      // An empty name skips the IsSSD check. With a null SpinUpTime each lifted comparison is
      // false, so that drive is skipped. For example, Normal 50 with Threshold 60 alerts, while
      // Normal 0 never does.
      return (string.IsNullOrEmpty(data.Name) || !IsSSD(data))
        && data.SpinUpTime?.Normal > 0 && data.SpinUpTime?.Threshold > 0 && data.SpinUpTime?.Normal <= data.SpinUpTime?.Threshold;
    }))
    {
      // Re-reads the first sample that the filter tested, to get the drive name for the message.
      SmartDynamicInfo data = kvp.Value.First().Data;

      SendAlert(
        alert: DT.Alerter.Storage.Alert.SpinUpTimeTooHigh,
        message: string.Format(CultureInfo.InvariantCulture, DT.Alerter.Storage.AlertMessage.SpinUpTimeTooHigh, data.Name),
        itemId: kvp.Key);
    };
  }
}
