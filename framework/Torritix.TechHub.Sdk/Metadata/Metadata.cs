using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Metadata;

/// <summary>
/// The state a datatype is in (or is configured to start in).
/// </summary>
public enum DatatypeState
{
    Active,
    Enabled,
    Disabled,
    Dormant,
    /// <summary>Collected when its event or a client asks (a datatype that is not periodic, enabled by a profile).</summary>
    Monitored,
    /// <summary>Its collector reports it supported: it can be collected from now on.</summary>
    Discovered,
    NotSupported,
    NotSupportedOnHardware,
    /// <summary>Can be collected for an alert once a client asks.</summary>
    Ready,
    /// <summary>Collected for a client's alert request.</summary>
    Collecting,
    /// <summary>Enabled and running by a configuration profile.</summary>
    Running,
    /// <summary>No state is stored for it: nothing has been asked of it yet.</summary>
    Idle,
    /// <summary>Kept from collection while a client's need for it is suspended.</summary>
    Suppressed,
    /// <summary>Its collector found it not applicable on this computer.</summary>
    NotApplicable,
    /// <summary>Collected for a configuration profile.</summary>
    Processing,
    /// <summary>Set up for a configuration profile, before collection starts.</summary>
    Initializing
}

/// <summary>
/// What every datatype's metadata tells: its identity, name, version and default state.
/// </summary>
public interface IDatatypeMetadata
{
    DatatypeId DatatypeId { get; }

    string Name { get; }

    Version Version { get; }

    string Description { get; }

    DatatypeState DefaultState { get; }

    Guid PluginId { get; set; }

    Version PluginVersion { get; set; }
}

/// <summary>
/// A datatype class carries its metadata. Covariant: a provider of a concrete metadata class is a provider
/// of its interfaces.
/// </summary>
public interface IMetadataProvider<out T>
{
    T Metadata { get; }
}


/// <summary>
/// A datatype's state changed.
/// </summary>
public class DatatypeStateChangedEventArgs : EventArgs
{
    public DatatypeStateChangedEventArgs(DatatypeId datatypeId, DatatypeState state)
    {
        DatatypeId = datatypeId;
        State = state;
    }

    /// <summary>A change from <paramref name="oldState"/> (undefined: none before) to <paramref name="newState"/>.</summary>
    public DatatypeStateChangedEventArgs(DatatypeId datatypeId, DatatypeState oldState, DatatypeState newState)
        : this(datatypeId, newState)
        => OldState = oldState;

    public DatatypeState OldState { get; } = (DatatypeState)(-1);

    public DatatypeState NewState => State;

    public DatatypeId DatatypeId { get; }

    public DatatypeState State { get; }
}

