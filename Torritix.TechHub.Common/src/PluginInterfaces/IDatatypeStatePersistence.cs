using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>Defines an interface for persisting the state of datatypes.</summary>
public interface IDatatypeStatePersistence
{
    /// <summary>Saves the state of a datatype if no state is stored for it yet.</summary>
    /// <param name="datatypeId">The datatype id.</param>
    /// <param name="name">The datatype name.</param>
    /// <param name="version">The datatype version.</param>
    /// <param name="datatypeState">The state to save.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task SaveIfNotFoundDatatypeStateAsync(DatatypeId datatypeId, string name, Version version, DatatypeState datatypeState, CancellationToken cancellationToken);

    /// <summary>Updates the stored state of a datatype.</summary>
    /// <param name="datatypeId">The datatype id.</param>
    /// <param name="datatypeState">The new state.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if the state was updated.</returns>
    Task<bool> UpdateDatatypeStateAsync(DatatypeId datatypeId, DatatypeState datatypeState, CancellationToken cancellationToken);

    /// <summary>Loads the stored state of a datatype.</summary>
    /// <param name="datatypeId">The datatype id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The datatype state.</returns>
    Task<DatatypeState> LoadDatatypeStateAsync(DatatypeId datatypeId, CancellationToken cancellationToken);
}
