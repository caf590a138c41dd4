/*
 * Persists three collaboration UI settings (a monthly-settings send timestamp and two touchpad
 * flags) through static ConfigValue properties on CollaborationPersistConfiguration, and exposes
 * them through the ICollaborationConfiguration interface. CollaborationConfiguration holds no
 * state of its own: each instance property forwards to the matching static one, so every instance
 * reads and writes the same values.
 */
using Torritix.Obviria.Configuration;
using Torritix.UUE.CoreCommon.Configurations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CollaborationPlugin.UI.Configurations;

public interface ICollaborationConfiguration
{
    DateTime CollaborationMothlySettingsLastSentDate { get; set; }
    bool CollaborationTouchpadExpanded { get; set; }
    bool CollaborationTouchpadPageLaunched { get; set; }
};

/// <summary>
/// The values live in static properties, so they are shared process-wide rather than held per
/// instance.
/// </summary>
public sealed class CollaborationPersistConfiguration : Config<CollaborationPersistConfiguration>
{
    public static ConfigValue<DateTime> CollaborationMonthySettingsLastTimeStamp
    {
        get => Get(DateTime.MinValue);
        set => Set(value);
    }

    public static ConfigValue<bool> CollaborationTouchpadExpanded
    {
        get => Get(true);
        set => Set(value);
    }

    public static ConfigValue<bool> CollaborationTouchpadPageLaunched
    {
        get => Get(false);
        set => Set(value);
    }
};

public class CollaborationConfiguration : ConfigurationBase, ICollaborationConfiguration
{
    public const string FileName = "Collaboration.cfg";

    public DateTime CollaborationMothlySettingsLastSentDate
    {
        // These forwarding accessors rely on ConfigValue<T> converting to and from T in both
        // directions, which the assignments here require.
        get => CollaborationPersistConfiguration.CollaborationMonthySettingsLastTimeStamp;
        set => CollaborationPersistConfiguration.CollaborationMonthySettingsLastTimeStamp = value;
    }
    public bool CollaborationTouchpadExpanded
    {
        get => CollaborationPersistConfiguration.CollaborationTouchpadExpanded;
        set => CollaborationPersistConfiguration.CollaborationTouchpadExpanded = value;
    }

    public bool CollaborationTouchpadPageLaunched
    {
        get => CollaborationPersistConfiguration.CollaborationTouchpadPageLaunched;
        set => CollaborationPersistConfiguration.CollaborationTouchpadPageLaunched = value;
    }

    /// <summary>
    /// Points ConfigurationBase at the static type that actually holds the values.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public override Type GetInternalConfigurationType()
    {
        return typeof(CollaborationPersistConfiguration);
    }
}
