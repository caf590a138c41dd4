using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Defines a Collection Datatype Item for collector plugin to populate for returning data.</summary>
public interface ICollectionDatatypeItem : IDatatypeItem, ICloneable
{
    /// <summary>Gets or sets the collection interval, if any.</summary>
    TimeSpan? Interval { get; set; }

    /// <summary>Gets or sets the CollectionId.</summary>
    CollectionId CollectionId { get; set; }

    /// <summary>The stored result's row id (0 until stored).</summary>
    long Id { get; set; }
}
