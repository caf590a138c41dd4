using Torritix.Obviria.Configuration;

namespace Torritix.UUE.CoreCommon.TakeOverScreen.Configurations;

/// <summary>
/// Represents a config file that will stores TakeOverScreen configuration.
/// </summary>
public sealed class TakeOverScreenPersistConfiguration : Config<TakeOverScreenPersistConfiguration>
{
    /// <summary>
    /// Empty string when nothing has been stored yet, so callers should test for empty rather than
    /// null.
    /// </summary>
    public static ConfigValue<string> ActiveTakeOverScreen { get => Get(defaultValue: string.Empty); set => Set(value); }

    public static ConfigValue<string> SourcePluginId { get => Get(defaultValue: string.Empty); set => Set(value); }
}
