using Torritix.TechHub.Metadata.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Metadata;

/// <summary>The device area a datatype belongs to.</summary>
public enum CommodityType
{
    Unspecified,
    Power,
    Battery,
    Thermal,
    Storage,
    Memory,
    Processor,
    Graphics,
    Display,
    Audio,
    Network,
    System
}

/// <summary>What makes a datatype be collected.</summary>
public enum CollectionTrigger
{
    OnDemand,
    Startup,
    Periodic,
    Event,
    Signal
}

/// <summary>How often a datatype's value changes.</summary>
public enum Volatility
{
    Low,
    Medium,
    High
}

/// <summary>Metadata of a collected datatype.</summary>
public interface ICollectionDatatypeMetadata : IDatatypeMetadata
{
    CommodityType Commodity { get; }

    string SchemaFile { get; }

    CollectionTrigger Trigger { get; }

    Volatility Volatility { get; }

    TimeSpan DefaultCollectionInterval { get; }

    TimeSpan ShortestCollectionInterval { get; }
}

/// <summary>The metadata fields every flavor shares.</summary>
public abstract class DatatypeMetadata : IDatatypeMetadata
{
    protected DatatypeMetadata(DatatypeId datatypeId, string name, Version version, DatatypeState defaultState)
    {
        DatatypeId = datatypeId;
        Name = name;
        Version = version;
        DefaultState = defaultState;
    }

    public DatatypeId DatatypeId { get; }

    public string Name { get; }

    public Version Version { get; }

    public string Description { get; init; }

    public DatatypeState DefaultState { get; }

    public Guid PluginId { get; set; }

    public Version PluginVersion { get; set; }

    public override string ToString() => $"{Name} {DatatypeId} v{Version}";
}

/// <summary>Metadata of a collected datatype, as each datatype class declares it.</summary>
public class CollectionDatatypeMetadata : DatatypeMetadata, ICollectionDatatypeMetadata
{
    public CollectionDatatypeMetadata(DatatypeId datatypeId, string name, Version version, CommodityType commodity, string schemaFile,
        DatatypeState defaultState, CollectionTrigger trigger, Volatility volatility, TimeSpan defaultCollectionInterval, TimeSpan shortestCollectionInterval)
        : base(datatypeId, name, version, defaultState)
    {
        Commodity = commodity;
        SchemaFile = schemaFile;
        Trigger = trigger;
        Volatility = volatility;
        DefaultCollectionInterval = defaultCollectionInterval;
        ShortestCollectionInterval = shortestCollectionInterval;
    }

    public CommodityType Commodity { get; }

    public string SchemaFile { get; }

    public CollectionTrigger Trigger { get; }

    public Volatility Volatility { get; }

    public TimeSpan DefaultCollectionInterval { get; }

    public TimeSpan ShortestCollectionInterval { get; }
}

/// <summary>Metadata of an analysis datatype.</summary>
public class AnalysisDatatypeMetadata : DatatypeMetadata, IAnalysisDatatypeMetadata
{
    public AnalysisDatatypeMetadata(DatatypeId datatypeId, string name, Version version, DatatypeState defaultState, params DependencyRule[] dependencyRules)
        : base(datatypeId, name, version, defaultState)
        => DependencyRules = dependencyRules;

    public IReadOnlyList<DependencyRule> DependencyRules { get; }
}

/// <summary>Metadata of an alert datatype.</summary>
public class AlertDatatypeMetadata : DatatypeMetadata, IAlertDatatypeMetadata
{
    public AlertDatatypeMetadata(DatatypeId datatypeId, string name, Version version, DatatypeState defaultState, AlertType alertType, Type alertParametersType, params DependencyRule[] dependencyRules)
        : base(datatypeId, name, version, defaultState)
    {
        AlertType = alertType;
        AlertParametersType = alertParametersType;
        DependencyRules = dependencyRules;
    }

    public AlertType AlertType { get; }

    public IReadOnlyList<DependencyRule> DependencyRules { get; }

    public Type AlertParametersType { get; }

    /// <summary>A new instance of the alert's parameters type (its default values).</summary>
    public IAlertParameters DefaultAlertParameters => (IAlertParameters)Activator.CreateInstance(AlertParametersType)!;
}
