using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

/// <summary>Defines an Alert (AKA Alerter) plugin object.</summary>
public interface IAlerter : IMetadataProducer<IAlertDatatypeMetadata>
{
    /// <summary>Evaluates the alert for each requesting client and returns the results.</summary>
    /// <param name="datatypeId">Datatype id to identify the metadata that you provided.</param>
    /// <param name="itemId">The item of interest for the datatype.</param>
    /// <param name="parameters">The alert parameters requested by each client.</param>
    /// <param name="dependencies">The dependent data samples as a dictionary.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>For each client, the alert parameters paired with the alert items that were produced.</returns>
    public Dictionary<ClientAppId, IEnumerable<(IAlertParameters, IAlertDatatypeItem)>> RunAlert(DatatypeId datatypeId, ItemId itemId, Dictionary<ClientAppId, IAlertParameters> parameters, Dictionary<Type, IEnumerable<SampleData>> dependencies, CancellationToken ct);
}
