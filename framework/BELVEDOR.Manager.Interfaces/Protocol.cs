using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Manager.Interfaces
{
    /// <summary>
    /// The installed products that take notification protocol URIs, and the URI that opens one of their plugins.
    /// </summary>
    public interface INotificationProtocolURI : IFrameworkPlugin
    {
        Task<List<ProtocolInformation>> GetInstalledProtocolURIs();

        Task<string> BuildProtocolURI(ProtocolParameters protocolParameters, ProtocolInformation protocolInformation);
    }

    public class ProtocolInformation
    {
        public ProtocolVersion SupportedProtocolVersion { get; set; }

        /// <summary>The URI scheme.</summary>
        public string ProtocolUri { get; set; }

        public string? DefaultApplicationName { get; set; }

        /// <summary>Application names by culture name.</summary>
        public Dictionary<string, string> LocalizedApplicationNames { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The plugin the URI opens, with its parameter and priority.
    /// </summary>
    public class ProtocolParameters
    {
        public ProtocolParameters(Guid startingPlugin, string? pluginParamter = null, int pluginPriority = 0)
        {
            StartingPlugin = startingPlugin;
            PluginParamter = pluginParamter;
            PluginPriority = pluginPriority;
        }

        public Guid StartingPlugin { get; }

        public string? PluginParamter { get; set; }

        public int PluginPriority { get; }
    }
}
