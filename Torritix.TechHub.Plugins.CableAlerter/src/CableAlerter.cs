namespace Torritix.TechHub.Plugins
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Torritix.Client.Framework.Interfaces;
  using Torritix.TechHub.Analytics.Common.Methods;
  using Torritix.TechHub.AnalyticsDatatypes;
  using Torritix.TechHub.Common;
  using Torritix.TechHub.Common.Attributes;
  using Torritix.TechHub.Common.Utilities.BaseClasses;
  using Torritix.TechHub.Datatypes;
  using Torritix.TechHub.Exceptions;
  using Torritix.TechHub.Sdk.Common.Identifiers;
  using Metadata;

  /// <summary>
  /// Cable Alerter
  /// </summary>
  [DtpPlugin(Id, Name, Description)]
  public class CableAlerter : BaseAlerterPlugin
  {
    /// <summary>
    /// Id is passed to the DtpPlugin attribute as the plugin's identity.
    /// </summary>
    private const string Id = "{336a68bb-fb11-4b21-9c5a-b48eeee9cdbc}";
    private const string Name = "Cable Alerter";
    private const string LogId = "CablAlrt";
    private const string Description = "Cable Alerter";

    /// <summary>
    /// Cable Alerter
    /// </summary>
    /// <param name="agent">Interface for agent</param>
    public CableAlerter(IAgent agent) : base(LogId) { }

    /// <summary>
    /// Represents the dependencies required for determining
    /// cable status change alerts
    /// </summary>
    /// <param name="CableInfoData">
    /// Collection of cable information samples
    /// </param>
    [AlertDependencies]
    private record CableStatusChangeDependencies(IEnumerable<BaseAnalyticsMethodRegistration<AlertDatatypeMetadata>.CollectionSample<CableInfo>> CableInfoData);

    /// <summary>
    /// Evaluates cable status changes and raises alerts when
    /// a cable's state differs from its previous sample.
    /// </summary>
    /// <param name="itemId">The item identifier for this evaluation</param>
    /// <param name="parameters">Alert parameters</param>
    /// <param name="dependencies">Signal dependencies</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>List of cable status change alert datatypes</returns>
    [AlertMethod]
    private List<AlertDatatypeItem<CableStatusChangeAlert>> EvaluateCableStatusChangeAlert(
        ItemId itemId,
        CableStatusChangeAlertParameters parameters,
        CableStatusChangeDependencies dependencies,
        CancellationToken ct)
    {
      // Throws when no samples are supplied at all. If samples exist but none are Connected or
      // Disconnected, an empty list is returned instead.
      if (!dependencies.CableInfoData.Any())
      {
        throw new InsufficientAnalyticsDependenciesException(nameof(CableInfo));
      }

      // Filter for connected and disconnected samples, sort by Timestamp, group by cable name
      var groupedCables = new Dictionary<string, List<BaseAnalyticsMethodRegistration<AlertDatatypeMetadata>.CollectionSample<CableInfo>>>();

      // Only Connected and Disconnected samples are kept, so a change into or out of any other
      // state is skipped and the samples on either side of it are compared directly. The sort
      // happens before grouping so each per-cable list keeps time order.
      foreach (var cableSample in dependencies.CableInfoData
          .Where(x => x.Data.CurrentState == CableState.Connected || x.Data.CurrentState == CableState.Disconnected)
          .OrderBy(x => x.Timestamp)
          .ToList())
      {
        // Grouping is by the string form of Name, so two samples whose names render the same are
        // treated as the same cable.
        if (!groupedCables.TryGetValue(cableSample.Data.Name.ToString(), out var cableList))
        {
          groupedCables[cableSample.Data.Name.ToString()] = [cableSample];
        }
        else
        {
          groupedCables[cableSample.Data.Name.ToString()].Add(cableSample);
        }
      }

      List<AlertDatatypeItem<CableStatusChangeAlert>> result = new List<AlertDatatypeItem<CableStatusChangeAlert>>();

      // Each cable's list is in timestamp order, so index i-1 is the sample just before i.
      // Range(1, Count - 1) yields nothing for a single sample, so a cable seen once raises no
      // alert; for a list of 3 it yields indices 1 and 2.
      foreach (var (_, cableInfos) in groupedCables)
      {
        // Find state changes between consecutive samples
        var alerts = Enumerable
            .Range(1, cableInfos.Count - 1)
            .Where(i => cableInfos[i - 1].Data.CurrentState != cableInfos[i].Data.CurrentState)
            .Select(i => new AlertDatatypeItem<CableStatusChangeAlert>(
                new CableStatusChangeAlert
                {
                  Name = cableInfos[i].Data.Name,
                  PreviousState = cableInfos[i - 1].Data.CurrentState,
                  CurrentState = cableInfos[i].Data.CurrentState
                },
                cableInfos[i].ItemId,
                DateTimeOffset.UtcNow))
            .ToList();

        // Each alert carries the ItemId of the later sample in the changed pair and the evaluation
        // time, not the sample timestamp.
        result.AddRange(alerts);
      }

      return result;
    }
  }
}
