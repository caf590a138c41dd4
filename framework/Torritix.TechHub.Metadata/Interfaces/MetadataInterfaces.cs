using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Metadata.Interfaces;

/// <summary>The kind of an analysis.</summary>
public enum AnalysisType
{
    Scheduled,
    OnDemand
}

/// <summary>The kind of an alert.</summary>
public enum AlertType
{
    Realtime,
    Scheduler,
    Constructed,
    Privacy
}

/// <summary>A collection that an analysis or alert was made from.</summary>
public record CollectionInfo(CollectionId CollectionId, DateTimeOffset Timestamp);

/// <summary>An analysis that an alert was made from.</summary>
public record AnalysisInfo(AnalysisId AnalysisId, DateTimeOffset FromTime, DateTimeOffset ToTime);

/// <summary>Metadata of an analysis datatype: the datatypes it is computed from.</summary>
public interface IAnalysisDatatypeMetadata : IDatatypeMetadata
{
    IReadOnlyList<DatatypeId> Dependencies { get; }
}

/// <summary>Metadata of an alert datatype: the datatypes it is raised from and its parameters' type.</summary>
public interface IAlertDatatypeMetadata : IDatatypeMetadata
{
    AlertType AlertType { get; }

    IReadOnlyList<DatatypeId> Dependencies { get; }

    Type AlertParametersType { get; }
}
