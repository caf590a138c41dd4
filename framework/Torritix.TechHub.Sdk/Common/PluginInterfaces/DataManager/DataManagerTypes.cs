using Torritix.Client.Framework.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces.DataManager;

/// <summary>What a data manager supports beside its own data. The data managers that serve client apps (Data, TableCleanup,
/// CollectionRequestSupport) register them: they add the known apps and their request handlers register clients.</summary>
[Flags]
public enum SupportFlags
{
    None = 0,
    Streaming = 1,
    Registration = 2,
    Data = 4 | Registration,
    File = 8,
    TableCleanup = 16 | Registration,
    CollectionRequestSupport = 32 | Registration,
    StreamingSupport = Streaming,
    Datatype = 64
}

/// <summary>A known client application's registration state, as stored.</summary>
public enum RegistrationState
{
    KnownApp = 0,
    Registered = 1,
    Unregistered = 2
}

/// <summary>Constraints of a table column.</summary>
[Flags]
public enum ColumnConstraint
{
    None = 0,
    NotNull = 1,
    Unique = 2,
    NotNullUnique = NotNull | Unique,
    PrimaryKey = 4
}

/// <summary>What to do with a table that exists (or not) when a table reference is created.</summary>
public enum CreationDisposition
{
    /// <summary>Open the table; create it when missing; recreate it when its version differs.</summary>
    RecreateIfNecessary,
    /// <summary>Open the table, failing when it does not exist.</summary>
    OpenExistingTableOrFail,
    /// <summary>Create the table, failing when it exists.</summary>
    CreateNewTableOrFail,
    /// <summary>Drop the table when it exists and create it anew.</summary>
    DropExistingAndCreateNewTable,
    /// <summary>Create the table only when it does not exist.</summary>
    IfNotExists,
    /// <summary>Recreate the database file before creating the table.</summary>
    AlwaysForceDbCreation,
    /// <summary>Keep the table and its rows: open it when it exists, create it when missing.</summary>
    Preserve
}

/// <summary>How an index treats duplicate values.</summary>
public enum UniqueIndexBehavior
{
    NonUnique,
    Throw,
    ThrowOnDuplicates,
    IgnoreDuplicates,
    ReturnCurrentIndexingValue,
    FailOnDuplicate
}

/// <summary>A table column: name, CLR type and constraints.</summary>
public record ColumnInfo(string Name, Type Type, ColumnConstraint Constraint);

/// <summary>A table's schema version.</summary>
public sealed record VersionInfo(int Major, int Minor, int Build, int Revision) : IComparable<VersionInfo>
{
    public int CompareTo(VersionInfo? other) => other is null ? 1 : ToVersion().CompareTo(other.ToVersion());

    public Version ToVersion() => new(Major, Minor, Build, Revision);

    public static VersionInfo Parse(string value)
    {
        var v = Version.Parse(value);
        return new VersionInfo(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }

    public override string ToString() => $"{Major}.{Minor}.{Build}.{Revision}";
}

/// <summary>Raised when a client application is registered or unregistered.</summary>
public class AppRegistrationStateEventArgs : EventArgs
{
    public AppRegistrationStateEventArgs(ClientAppId clientAppId, string name)
    {
        ClientAppId = clientAppId;
        Name = name;
    }

    public ClientAppId ClientAppId { get; }

    public string Name { get; }
}

/// <summary>A data manager that streams its datatypes to subscribed clients.</summary>
public interface IStreamingSupport
{
    Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId, DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer, CancellationToken cancellationToken);
}

/// <summary>A data manager that keeps the client registrations.</summary>
public interface IRegistrationSupport
{
    Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

    Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

    Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

    ValueTask<IEnumerable<(ClientAppId Id, string Name)>> GetKnownApplicationsAsync(CancellationToken cancellationToken);

    Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken cancellationToken);

    Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken cancellationToken);
}

/// <summary>The secure file store: files kept for a while and handed to clients as copies.</summary>
public interface ISecureFileStorePlugin : IAgentPlugin, IInitializationNotificationSupport
{
    Task StoreFileAsync(SecureFileId fileId, string path, TimeSpan retention, CancellationToken ct);

    Task<(string, string)> RetrieveFileAsync(SecureFileId fileId, ClientAppId appId, CancellationToken ct);

    Task RemoveFileAsync(SecureFileId fileId, CancellationToken ct);

    Task<bool> FileExistsAsync(SecureFileId fileId, CancellationToken ct);
}
