// Stands in for the plugin that names the Astra servers: both the registration (DMF) and the telemetry server come
// from the ASTRA_SERVER_URL setting (environment), e.g. the Astra server stand-in's http://127.0.0.1:<port>/.
using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common.PluginInterfaces.Transmission.Interfaces;

namespace Torritix.Client.Framework.Plugin.DeviceManager
{
    [Plugin("{2d8e5b14-7c93-4a61-b0f5-9e3a6c4d1b72}", "Astra Server Configuration (stand-in)")]
    [PublishedInterface(typeof(IAstraServerConfig))]
    public sealed class AstraServerConfigPlugin : IAstraServerConfig
    {
        public const string Setting = "ASTRA_SERVER_URL";

        public AstraServerUri GetServerUri()
        {
            var server = new Uri(Environment.GetEnvironmentVariable(Setting) ?? throw new InvalidOperationException($"{Setting} is not set"));
            return new AstraServerUri(server, server);
        }
    }
}
