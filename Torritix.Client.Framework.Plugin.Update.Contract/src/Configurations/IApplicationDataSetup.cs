using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// Class IApplicationDataSetup is responsible for setting up the Application Data
    /// </summary>
    public interface IApplicationDataSetup
    {
        /// <summary>
        /// Takes company and product names from the agent to build the config folder.
        /// </summary>
        void Initialize(IAgent agent);
    }
}
