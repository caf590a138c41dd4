namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Indicates the reason why the instrument was collecting the datatype.</summary>
public enum CollectionReason
{
    /// <summary>The analytics requested data.</summary>
    OnDemand = 1,

    /// <summary>The Instrumentation Manager periodically requested collection (i.e. polling based collectors).</summary>
    Periodic,

    /// <summary>The Instrumentation Manager collected because one of the events for a given datatype associated collector had fired (i.e. event based system global collectors).</summary>
    EventBased
}
