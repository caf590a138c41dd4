using Torritix.Client.Framework.Interfaces;

namespace Torritix.UUE.CoreCommon.UnifiedAgent;

/// <summary>
/// Defines service agent (<see cref="IAgent"/>) container object.
/// </summary>
public interface IServiceAgentContainer
{
    /// <summary>
    /// Occurs when service agent completed initialization.
    /// </summary>
    event EventHandler Ready;

    /// <summary>
    /// Gets a value indicating whether service agent finished initialization and available to use.
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Tries to get service agent synchronously within specified timeout.
    /// </summary>
    /// <param name="timeout">
    /// The timespan to wait for the service agent to be obtained, or a TimeSpan that represents -1 milliseconds to wait indefinitely.
    /// </param>
    /// <returns>The instance of <see cref="IAgent"/> otherwise - exception.</returns>
    IAgent GetAgent(TimeSpan timeout);

    /// <summary>
    /// Tries to get service agent asynchronously (NON-DEADLOCKING).
    /// </summary>
    /// <returns>The instance of <see cref="IAgent"/>.</returns>
    Task<IAgent> GetAgentAsync();

    /// <summary>
    /// Tries to get service agent synchronously within 20 seconds timeout.
    /// </summary>
    /// <returns>The instance of <see cref="IAgent"/> by out parameter otherwise - null value.</returns>
    bool TryGetAgent(out IAgent agent);

    /// <summary>
    /// Tries to get service agent synchronously within specified timeout.
    /// Do not fire exception, it returns the result of true or false to check whether exists or not.
    /// </summary>
    /// <param name="timeout">
    /// The timespan to wait for the service agent to be obtained, or a TimeSpan that represents -1 milliseconds to wait indefinitely.
    /// </param>
    /// <returns>The instance of <see cref="IAgent"/> by out parameter otherwise - null value.</returns>
    bool TryGetAgent(TimeSpan timeout, out IAgent agent);
}
