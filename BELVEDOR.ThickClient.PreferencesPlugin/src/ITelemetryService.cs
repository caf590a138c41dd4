using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.PluginConditions;

namespace BELVEDOR.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// This class manages collecting preference data from the <see cref="BELVEDORConsolePreferencesHelper"/> plugin.
    /// </summary>
    public interface ITelemetryService : IDisposable
    {
        /// <summary>
        /// Telemetry preference plugin condition event.
        /// </summary>
        event EventHandler<PluginCondition>? PreferencePluginConditionEvent;

        /// <summary>
        /// Fetches the Condition of the Telemetry Preference plugin.
        /// </summary>
        /// <returns>PluginCondition.</returns>
        public Task<PluginCondition> GetPreferencePluginConditionAsync();

        /// <summary>
        /// Asynchronously retrieves the user preference for the specified preference identifier.
        /// </summary>
        /// <typeparam name="T">The type of the preference.</typeparam>
        /// <param name="preferenceId">The unique identifier of the preference to retrieve.</param>
        /// <returns>The preference value.</returns>
        Task<object> GetUserPreferenceAsync<T>(Guid preferenceId);

        /// <summary>
        /// Asynchronously checks if a user preference exists for the specified preference identifier.
        /// </summary>
        /// <param name="preferenceId">The unique identifier of the preference to check.</param>
        /// <returns>True if the preference exists; otherwise, false.</returns>
        Task<bool> UserPreferenceExistAsync(Guid preferenceId);

        /// <summary>
        /// Sets the user preference for a specific identifier and stores the value.
        /// </summary>
        /// <param name="preferenceId">The unique identifier of the preference to set.</param>
        /// <param name="preferenceData">The preference value to be set.</param> 
        Task SetUserPreferenceAsync(Guid preferenceId, object preferenceData);
    }
}
