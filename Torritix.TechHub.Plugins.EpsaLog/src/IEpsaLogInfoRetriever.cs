/*
 * Abstraction for getting all parsed ePSA records, or null when unreadable.
 */
using System.Collections.Generic;

namespace Torritix.TechHub.Plugins
{
    public interface IEpsaLogInfoRetriever
    {
        List<EpsaLogInfoEx> GetAllEpsaLogInfo();
    }
}
