using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.Update.Contract.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Plugin.Update.Contract
{
    /// <summary>
    /// Update plugin contract; every member is asynchronous and returns a Task.
    /// </summary>
    public interface IUpdate : IFrameworkPlugin
    {
        /// <summary>
        /// Enable Update plugin
        /// </summary>
        /// <returns></returns>
        Task Enable();

        /// <summary>
        /// Disable Update plugin
        /// </summary>
        /// <returns></returns>
        Task Disable();

        /// <summary>
        /// Disable Update plugin for given TimeSpan
        /// </summary>
        /// <param name="disableFor">Time duration for which plugin will be disabled</param>
        /// <returns></returns>
        Task Disable(TimeSpan disableFor);

        /// <summary>
        /// Disable Update plugin until date passed
        /// </summary>
        /// <param name="disableUntil">DateTime until which plugin should be disabled</param>
        /// <returns></returns>
        Task Disable(DateTime disableUntil);

        /// <summary>
        /// Sets user consent property to the action produced by Update plugin workflow.
        /// </summary>
        /// <param name="consent">User consent action</param>
        /// <returns></returns>
        Task SetConsent(UpdateUserConsent consent);

        /// <summary>
        /// Sets user consent property to action produced on the given component.
        /// </summary>
        /// <param name="componentId">Component ID</param>
        /// <param name="consent">User consent action</param>
        /// <returns></returns>
        Task SetConsent(string componentId, UpdateUserConsent consent);

        /// <summary>
        /// Gets user consent property to action produced on the given component.
        /// </summary>
        /// <param name="componentId">Component ID</param>
        /// <returns></returns>
        Task<UpdateUserConsent> GetConsent(string componentId);

        /// <summary>
        /// Get the component list on which update has been installed
        /// </summary>
        /// <returns>Component ids.</returns>
        Task<string[]> GetComponentIds();
    }
}
