/*
 * Resolves the service base URLs from an IAstraServerConfig plugin, found lazily through the
 * current agent's plugin manager. When no such plugin is found, each getter returns its fixed
 * default URL instead. A found plugin is cached in a static field, so each later call skips the
 * lookup.
 */
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.PluginInterfaces.Transmission.Interfaces;

namespace Torritix.TechHub.Plugins.Helper;

internal static class ServerConfigHelper
{
    public static string GetDMFServerURL()
    {
        return AstraServerConfig != null ?
            AstraServerConfig?.GetServerUri().DMFServerURI.ToString() :
            "https://dmf-server.example";
    }

    public static string GetAstraServerURL()
    {
        return AstraServerConfig != null ?
            AstraServerConfig?.GetServerUri().AstraServerURI.ToString() :
            "https://telemetry-server.example/";
    }

    private static readonly object _dmLock = new object();
    private static IAstraServerConfig _astraServerConfig;
    /// <summary>
    /// Double-checked locking: the fast path returns the cached instance without locking, and the
    /// lock ensures only one thread performs the lookup at a time.
    /// </summary>
    private static IAstraServerConfig AstraServerConfig
    {
        get
        {
            if (_astraServerConfig != null)
            {
                return _astraServerConfig;
            }

            lock (_dmLock)
            {
                if (_astraServerConfig != null)
                {
                    return _astraServerConfig;
                }
                // A null result is not cached, so every later access searches the plugin manager
                // again until a plugin is found.
                _astraServerConfig = Torritix.Client.Framework.Agent.AgentInstance.Current.PluginManager.FindPluginByType<IAstraServerConfig>();
                return _astraServerConfig;
            }
        }
    }
}
