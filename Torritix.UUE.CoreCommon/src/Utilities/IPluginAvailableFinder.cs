/*
 * Checks which plugins are available; only the purchase app check is synchronous, and the others
 * return tasks.
 */
namespace Torritix.UUE.CoreCommon.Utilities;

public interface IPluginAvailableFinder
{
    bool IsPurchaseAppPluginAvailable();
    Task<bool> IsPowerPluginAvailableAsync();
    Task<bool> IsDisplayPluginAvailableAsync();
    Task<bool> IsCollaborationPluginAvailableAsync();
    Task<bool> IsPresenceDetectionPluginAvailableAsync();
}
