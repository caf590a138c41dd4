using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

/// <summary>Defines an Analysis Datatype Item for analyzer plugin to populate for returning data.</summary>
public interface IAnalysisDatatypeItem: IDatatypeItem, ICloneable
{
    /// <summary>Gets or sets the collection of DatatypeIds used to produce this Analysis. First element of the tuple is the DatatypeId.
    /// Second element is the CollectionInfo of the collection used.</summary>
    /// <value>The collection of DatatypeIds and CollectionInfo objects that represent the collections used to perform this analysis.</value>
    IEnumerable<(DatatypeId DatatypeId, CollectionInfo Collection)> CollectionDetails { get; set; }

    /// <summary>Get or set the AnalysisId.</summary>
    /// <value> AnalysisId assigned from Identifier class.</value>
    AnalysisId AnalysisId { get; set; }

    /// <summary>Gets or sets FromTime.</summary>
    /// <value>The time range begins at FromTime.</value>
    DateTimeOffset FromTime { get; set; }

    /// <summary>Gets or sets ToTime.</summary>
    /// <value>The time range end at ToTime.</value>
    DateTimeOffset ToTime { get; set; }

    /// <summary>Gets or sets the AnalysisType for this instance.</summary>
    /// <value>The AnalysisType for this instance.</value>
    AnalysisType AnalysisType { get; set; }

    /// <summary>Gets or sets the InputQuality of this instance.</summary>
    /// <value>The InputQuality is expressed as a double from 1.0 to 0.0 of the underlying data that was used to run the analyzer and 1.0 being best quality.</value>
    double InputQuality { get; set; }

    /// <summary>Gets the AnalysisScore instance.</summary>
    /// <value>The AnalysisScore for this instance.</value>
    double? AnalysisScore { get; }
}
