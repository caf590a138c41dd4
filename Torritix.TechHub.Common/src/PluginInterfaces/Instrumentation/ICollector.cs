using Torritix.TechHub.Metadata;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

///<summary>Defines an Instrumentation plugin object for collecting data.</summary>
public interface ICollector : IMetadataProducer<ICollectionDatatypeMetadata>
{
    /// <summary>Collects a list of datatype values portaying a Datatype.</summary>
    /// <param name="datatypeId">Datatype id to identify the metadata that you provided.</param>
    /// <param name="itemId">item id to identify the linking item.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <remarks>Collector implementations may assume a serial execution model; only one datatype at a time is requested.</remarks>
    /// <returns>Collection of ICollectionDatatypeItem that was collected, can be empty if no data was collected. If adding to another collection, the instances should be cloned rather than passing by reference.</returns>
    List<ICollectionDatatypeItem> CollectData(DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

    /// <summary>Event to notify about any value update for the events defined in the collector's supported datatypes.</summary>
    event EventHandler<DatatypeValueChangedArg> DatatypeValueChanged;

    /// <summary>Updates the subscription request by observer to collector rule for monitoring a datatype.</summary>
    /// <param name="datatypeId">Datatype item type.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task OnActivateAsync(DatatypeId datatypeId, CancellationToken ct);

    /// <summary>Updates the subscription request by observer to collector rule for not monitoring a datatype.</summary>
    /// <param name="datatypeId">Datatype item type.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task OnDeactivateAsync(DatatypeId datatypeId, CancellationToken ct);
}
