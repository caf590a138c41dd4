using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices;

/// <summary>
/// Hands out the device instances of the first handler (in priority order) that reaches the device, or of every
/// such handler when <c>enumerateAll</c> is set (batteries may sit behind several interfaces).
/// </summary>
public class InstanceProvider(LinkedList<BaseDataRetrieveRequestHandler> handlers, IDtpLog log, bool enumerateAll = false)
{
    public IEnumerable<object> GetInstances(SupportedDataRetrievalInterface retrievalInterface = SupportedDataRetrievalInterface.All)
    {
        var instances = new List<object>();
        foreach (var handler in handlers.Where(h =>
                     retrievalInterface == SupportedDataRetrievalInterface.All || h.RetrievalInterface == retrievalInterface))
        {
            try
            {
                if (!handler.IsSupported())
                {
                    continue;
                }

                instances.AddRange(handler.RetrieveInstances());
            }
            catch (Exception ex)
            {
                log?.Debug($"{handler.GetType().Name} ({handler.RetrievalInterface}) failed: {ex.Message}");
                continue;
            }

            if (!enumerateAll && instances.Count > 0)
            {
                break;
            }
        }

        return instances;
    }
}
