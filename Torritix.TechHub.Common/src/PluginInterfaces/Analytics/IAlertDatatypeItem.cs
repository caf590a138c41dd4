using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
namespace Torritix.TechHub.Common.PluginInterfaces.Analytics;

/// <summary>Defines an Alert Datatype Item for alerter plugin to populate for returning data.</summary>
public interface IAlertDatatypeItem : IDatatypeItem, ICloneable
{
    /// <summary>Gets or Sets The quality of the underlying data that was used to run the analyzer.</summary>
    /// <value>The quality is expressed as a double from 1.0 to 0.0 with 1.0 being best quality.</value>
    double InputQuality { get; set; }

    /// <summary>Gets The computed analysis score.  The score is a value between 0.0 and 1.0 or null if the score was not computed.</summary>
    /// <value>Gets the computed analysis score in the range of 0.0 to 1.0 or null, if the score was not computed.</value>
    double? AlertScore { get; }

    /// <summary>Gets or Sets the AlertId for this instance.</summary>
    /// <value>If this is a DelayedAlerter, then the AlertId should be null.</value>
    AlertId? AlertId { get; set; }

    /// <summary>Gets or Sets the AlertType for this instance.</summary>
    AlertType AlertType { get; set; }

    /// <summary>Gets or Sets the FromTime property for this instance.</summary>
    DateTimeOffset? FromTime { get; set; }

    /// <summary>Gets or Sets the ToTime property for this instance.</summary>
    DateTimeOffset? ToTime { get; set; }

    /// <summary>Gets or Sets the collection of collections details used to compute this alert.</summary>
    IEnumerable<(DatatypeId AlertDatatypeId, CollectionInfo Collection)> CollectionDetails { get; set; }

    /// <summary>Gets or Sets the collection of analysis details used to compute this alert.</summary>
    IEnumerable<(DatatypeId AlertDatatypeId, AnalysisInfo Analysis)> AnalysisDetails { get; set; }
}
