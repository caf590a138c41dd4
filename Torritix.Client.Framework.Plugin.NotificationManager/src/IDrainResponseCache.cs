/*
 * Declares a single asynchronous operation that drains the response cache.
 */
using System.Threading.Tasks;

namespace BELVEDOR.NotificationPlugin
{

    interface IDrainResponseCache
    {
        Task DrainResponseCacheAsync();
    }

}
