using Torritix.Client.Framework.Common;
using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Commodity;

/// <summary>The commodity data manager, as the commodity request handler needs it: an agent plugin with registrations, streaming, readiness.</summary>
public interface IDataManager : IAgentPlugin, IRegistrationSupport, IStreamingSupport, IInitializationNotificationSupport
{
}
