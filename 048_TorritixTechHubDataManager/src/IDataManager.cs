using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

namespace Torritix.TechHub.Commodity;

/// <summary>The commodity data manager, as the commodity request handler needs it: registrations, streaming, readiness.</summary>
public interface IDataManager : IRegistrationSupport, IStreamingSupport, IInitializationNotificationSupport
{
}
