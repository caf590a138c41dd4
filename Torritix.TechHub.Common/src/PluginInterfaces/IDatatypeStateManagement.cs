using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>Defines an interface for managing the state of datatypes.</summary>
public interface IDatatypeStateManagement
{
    /// <summary>Sets the state of a datatype.</summary>
    /// <param name="datatypeId">The datatype id.</param>
    /// <param name="state">The new state.</param>
    /// <param name="role">The role of the caller.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task SetDatatypeStateAsync(DatatypeId datatypeId, DatatypeState state, UserRole role, CancellationToken ct);

    /// <summary>Gets the state of a datatype.</summary>
    /// <param name="datatypeId">The datatype id.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>The datatype state.</returns>
    Task<DatatypeState> GetDatatypeStateAsync(DatatypeId datatypeId, CancellationToken ct);

    /// <summary>Event raised when the state of a datatype changes.</summary>
    event EventHandler<DatatypeStateChangedEventArgs> DatatypeStateChanged;
}
