using System.Collections.Generic;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Provides methods for retrieving built-in display information.
/// </summary>
public interface IBuiltInDisplayInfoRetriever
{
    /// <summary>
    /// Retrieves information about all built-in displays based on the system power state.
    /// </summary>
    /// <param name="knownState">The known <see cref="PowerStatus"/> of the system.</param>
    /// <returns>
    /// A list of <see cref="BuiltInDisplayInfoEx"/> describing the built-in displays.
    /// </returns>
    List<BuiltInDisplayInfoEx> GetBuiltInDisplayInfo(PowerStatus knownState);
}
