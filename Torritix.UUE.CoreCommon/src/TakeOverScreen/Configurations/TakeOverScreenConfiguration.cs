/*
 * Holds the takeover screen configuration. ActiveTakeOverScreen and SourcePluginId forward to
 * static members of TakeOverScreenPersistConfiguration, so every instance shares those two values,
 * while ModuleEnabled is an ordinary per-instance property. GetInternalConfigurationType reports
 * that backing type.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.UUE.CoreCommon.Configurations;

namespace Torritix.UUE.CoreCommon.TakeOverScreen.Configurations;

/// <summary>
/// Represents a config file that will stores TakeOverScreen configuration.
/// </summary>
public class TakeOverScreenConfiguration : ConfigurationBase, ITakeOverScreenConfiguration
{
    public const string FileName = "TakeOverScreen.cfg";

    public string ActiveTakeOverScreen
    {
        get => TakeOverScreenPersistConfiguration.ActiveTakeOverScreen;
        set => TakeOverScreenPersistConfiguration.ActiveTakeOverScreen = value;
    }

    public string SourcePluginId
    {
        get => TakeOverScreenPersistConfiguration.SourcePluginId;
        set => TakeOverScreenPersistConfiguration.SourcePluginId = value;
    }

    public bool ModuleEnabled { get; set; }

    [ExcludeFromCodeCoverage]
    public override Type GetInternalConfigurationType() => typeof(TakeOverScreenPersistConfiguration);
}
