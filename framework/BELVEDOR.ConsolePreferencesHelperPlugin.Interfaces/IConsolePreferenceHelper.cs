using System;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.ConsolePreferencesHelperPlugin.Interfaces
{
    /// <summary>
    /// Reads and writes the preferences of the console's user (and reads the system's), by preference id.
    /// </summary>
    public interface IConsolePreferenceHelper : IFrameworkPlugin
    {
        Task<object> GetSystemPreference<T>(Guid preferenceId);

        Task<bool> SystemPreferenceExist(Guid preferenceId);

        Task<object> GetUserPreference<T>(Guid preferenceId);

        Task SetUserPreference(Guid preferenceId, object preferenceData);

        Task DeleteUserPreference(Guid preferenceId);

        Task<bool> UserPreferenceExist(Guid preferenceId);
    }
}
