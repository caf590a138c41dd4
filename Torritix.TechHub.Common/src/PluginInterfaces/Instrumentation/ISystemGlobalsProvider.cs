using Torritix.TechHub.Common.Utilities;

namespace Torritix.TechHub.Common.PluginInterfaces.Instrumentation;

/// <summary>Defines an interface for provider that supports system globals.</summary>
/// <remarks>
///     Implementation defines the set of system global values. It updates them by raising
///     events to notify subscribers (subscribe via ISystemGlobalsSubscriber)
/// </remarks>
public interface ISystemGlobalsProvider
{
    /// <summary>Event raised when a system global property value is updated.</summary>
    event EventHandler<PropertyUpdateEventArgs> PropertyUpdateEvent;

    /// <summary>Gets initial value of the provided GlobalProperty.</summary>
    /// <param name="property">The GlobalProperty whose value is to be returned.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>A task returning a tuple containing the value of the GlobalProperty and the type of the value.</returns>
    Task<(string, Type)> GetInitialValueAsync(GlobalProperty property, CancellationToken ct);
}
