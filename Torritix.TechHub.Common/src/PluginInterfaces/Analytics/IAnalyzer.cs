using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

/// <summary>Defines an Analysis (AKA Analyzer) plugin object.</summary>
public interface IAnalyzer : IMetadataProducer<IAnalysisDatatypeMetadata>
{
    /// <summary>Perform analysis and return results.</summary>
    /// <param name="datatypeId">Datatype id to identify the metadata that you provided.</param>
    /// <param name="itemId">The item of interest for the datatype.</param>
    /// <param name="fromTime">Represents the lower bound of time range for the analysis.</param>
    /// <param name="toTime">Represents the upper bound of time range for the analysis.</param>
    /// <param name="dependencies">The dependent data samples as a dictionary.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>Collection of IAnalysisDatatypeItem that was produced, can be empty if no analysis was produced.</returns>
    public IEnumerable<IAnalysisDatatypeItem> RunAnalysis(DatatypeId datatypeId, ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime, Dictionary<Type, IEnumerable<SampleData>> dependencies, CancellationToken ct);
}
