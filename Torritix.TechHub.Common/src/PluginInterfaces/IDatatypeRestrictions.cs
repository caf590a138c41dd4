using Torritix.TechHub.Common.Utilities;
namespace Torritix.TechHub.Common.PluginInterfaces;

/// <summary>Defines an interface for APIs that report datatype restriction policy values.</summary>
public interface IDatatypeRestrictions
{
    /// <summary>Asynchronously gets the current datatype restriction policy values.</summary>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task contains the datatype restriction values.</returns>
    public Task<DatatypeRestrictions> GetCurrentDatatypeRestrictionsAsync(CancellationToken ct);
}
