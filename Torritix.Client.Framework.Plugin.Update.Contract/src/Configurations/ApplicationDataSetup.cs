using Torritix.Client.Framework.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    /// <summary>
    /// Class ApplicationDataSetup sets up the ApplicationData for Agent modules 
    /// </summary>

    [ExcludeFromCodeCoverage]
    public class ApplicationDataSetup : IApplicationDataSetup
    {
        public void Initialize(IAgent agent)
        {
            // The agent's company and product names become the first two folders under the config
            // root.
            ApplicationData.Initialize(
                new UpdatePluginData(agent.CompanyName , agent.ProductName)
           );
        }
    }
}
