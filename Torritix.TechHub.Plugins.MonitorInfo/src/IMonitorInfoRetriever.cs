using System.Collections.Generic;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Provides methods for retrieving monitor information.
/// </summary>
public interface IMonitorInfoRetriever
{
    /// <summary>
    /// Gets all monitors information
    /// </summary>
    /// <returns>List of MonitorInfoEx</returns>
    List<MonitorInfoEx> GetAllMonitors();
}
