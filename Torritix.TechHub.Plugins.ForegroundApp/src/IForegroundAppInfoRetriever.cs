using System;
using System.Collections.Generic;
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Common interface for retrieving foreground application information.
/// </summary>
public interface IForegroundAppInfoRetriever : IDisposable
{
    /// <summary>
    /// Retrieves information about all foreground windows.
    /// </summary>
    /// <returns>A collection of foreground application information items.</returns>
    IEnumerable<CollectionDatatypeItem<ForegroundApplicationInfo>> GetAllWindows();
}
