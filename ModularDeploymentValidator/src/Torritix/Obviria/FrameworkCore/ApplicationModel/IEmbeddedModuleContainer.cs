using System;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// ModulePathName and ModuleGuid are meaningful only after a call to Load.
    /// </summary>
    public interface IEmbeddedModuleContainer
    {
        /// <summary>
        /// Returns the path where the module is deployed.
        /// </summary>
        /// <remarks>
        /// Useful for supplementary resources for the module.
        /// For example, the path can be used to search for the module's configuration file.
        /// </remarks>
        string ModulePathName { get; }

        /// <summary>
        /// Returns the guid specifed for the module on boot.
        /// </summary>
        Guid ModuleGuid { get; }

        /// <summary>
        /// Initializes the application module.
        /// </summary>
        /// <param name="modulePathName">Location where the application module has been deployed.</param>
        /// <returns>Flag indicates whether the module was loaded.</returns>
        bool Load(string modulePathName);

        /// <summary>
        /// Unload the module embedded.
        /// </summary>
        /// <param name="unloadReason">The reason the module had been unloaded.</param>
        void Unload(ModuleUnloadReason unloadReason);
    }
}
