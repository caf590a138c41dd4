using Torritix.TechHub.Sdk.Common.PluginInterfaces;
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

/// <summary>One datatype an analysis or alert is computed from, and how its samples are picked.</summary>
public record DependencyRule(Type DatatypeType, RetrievalOptions RetrievalOptions);

/// <summary>Metadata that names the datatypes its datatype is computed from.</summary>
public interface IDependencyRules
{
    IReadOnlyList<DependencyRule> DependencyRules { get; }
}

/// <summary>Metadata of an analysis datatype.</summary>
public interface IAnalysisDatatypeMetadata : IDatatypeMetadata, IDependencyRules
{
}

/// <summary>Metadata of an alert datatype: its kind and its parameters' type.</summary>
public interface IAlertDatatypeMetadata : IDatatypeMetadata, IDependencyRules
{
    AlertType AlertType { get; }

    Type AlertParametersType { get; }

    /// <summary>The parameters a default subscription runs the alert with.</summary>
    IAlertParameters DefaultAlertParameters => (IAlertParameters)Activator.CreateInstance(AlertParametersType)!;
}

/// <summary>
/// Parameters a client gives an alert.
/// </summary>
public interface IAlertParameters
{
}

