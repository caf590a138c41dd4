using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.TakeOverScreen.Configurations;

/// <summary>
/// Class for save/get TakeOverScreen user settings.
/// </summary>
public interface ITakeOverScreenConfiguration : IConfiguration
{
    /// <summary>
    /// Stores the current takeover screen and the plugin that raised it.
    /// </summary>
    string ActiveTakeOverScreen { get; set; }

    string SourcePluginId { get; set; }
}
