using StreamJsonRpc;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.Sdk.Common.PluginInterfaces;

/// <summary>
/// One stored or streamed value of a datatype: the protobuf message's bytes and where they come from.
/// </summary>
public interface IDatatypeItem
{
    ItemId ItemId { get; set; }

    DateTimeOffset Timestamp { get; set; }

    Guid PluginId { get; set; }

    Version PluginVersion { get; set; }

    byte[] SerializedBlob { get; set; }
}

/// <summary>
/// A datatype's value changed: the collection manager should collect it.
/// </summary>
public class DatatypeValueChangedArg : EventArgs
{
    public DatatypeValueChangedArg(DateTimeOffset timestamp, DatatypeId datatypeId, ItemId itemId)
    {
        Timestamp = timestamp;
        DatatypeId = datatypeId;
        ItemId = itemId;
    }

    public DateTimeOffset Timestamp { get; }

    public DatatypeId DatatypeId { get; }

    public ItemId ItemId { get; }
}

/// <summary>
/// Items of a datatype streamed to a subscriber.
/// </summary>
public class DatatypeStreamingArg : EventArgs
{
    public DatatypeStreamingArg(DatatypeId datatypeId, ItemId itemId, IEnumerable<IDatatypeItem> data)
    {
        DatatypeId = datatypeId;
        ItemId = itemId;
        Data = data;
    }

    public DatatypeId DatatypeId { get; }

    public ItemId ItemId { get; }

    public IEnumerable<IDatatypeItem> Data { get; }
}

/// <summary>
/// A disposable that can cross a JSON-RPC connection: disposing it on the client ends the subscription on the server.
/// </summary>
[RpcMarshalable]
public partial interface IMarshalableDisposable : IDisposable
{
}

/// <summary>
/// A plugin's initialization state.
/// </summary>
public enum InitializationState
{
    NotInitialized,
    Initialized
}

public class InitializationStateEventArgs : EventArgs
{
    public InitializationStateEventArgs(InitializationState currentState) => CurrentState = currentState;

    public InitializationState CurrentState { get; }
}

/// <summary>
/// A plugin that tells when it has finished initializing.
/// </summary>
public interface IInitializationNotificationSupport
{
    event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    ValueTask<InitializationState> GetCurrentInitializationStateAsync();
}

/// <summary>
/// One named condition a plugin's initialization waits for.
/// </summary>
public class InitializationNotificationCondition
{
    public InitializationNotificationCondition(string name, Func<bool> condition)
    {
        Name = name;
        Condition = condition;
    }

    public string Name { get; }

    public Func<bool> Condition { get; }
}

/// <summary>
/// Tracks a plugin's initialization: it is initialized once all its conditions hold and it has been signalled;
/// callers wait for that, and subscribers hear it once.
/// </summary>
public class InitializationNotificationSupport : IInitializationNotificationSupport
{
    private readonly object _owner;
    private readonly IDtpLog? _log;
    private readonly IReadOnlyList<InitializationNotificationCondition> _conditions;
    private readonly TaskCompletionSource _initialized = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public InitializationNotificationSupport(object owner, IDtpLog? log, IEnumerable<InitializationNotificationCondition> conditions)
    {
        _owner = owner;
        _log = log;
        _conditions = conditions.ToList();
    }

    [System.Runtime.CompilerServices.OverloadResolutionPriority(-1)]
    public InitializationNotificationSupport(object owner, IDtpLog? log, IEnumerable<Func<bool>> conditions)
        : this(owner, log, conditions.Select((c, i) => new InitializationNotificationCondition($"condition {i}", c)).ToList())
    {
    }

    /// <summary>Without conditions: initialized once its owner signals it.</summary>
    public InitializationNotificationSupport(object owner, IDtpLog? log)
        : this(owner, log, Array.Empty<InitializationNotificationCondition>())
    {
    }

    public InitializationNotificationSupport(object owner, IDtpLog? log, Func<bool> condition)
        : this(owner, log, [new InitializationNotificationCondition(owner?.GetType().Name ?? "plugin", condition)])
    {
    }

    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    public InitializationState CurrentState => _initialized.Task.IsCompleted ? InitializationState.Initialized : InitializationState.NotInitialized;

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() => ValueTask.FromResult(CurrentState);

    /// <summary>
    /// True when every condition holds, checked in order up to the first unmet one, which is logged: a later
    /// condition may act on what the earlier ones ensure (122 initializes its transmitters once the collection
    /// manager is there).
    /// </summary>
    public bool InitializationConditionsMet()
    {
        var unmet = _conditions.FirstOrDefault(c => !c.Condition());
        if (unmet != null)
        {
            _log?.Trace($"{_owner?.GetType().Name}: waiting for {unmet.Name}");
        }

        return unmet == null;
    }

    /// <summary>
    /// Marks the plugin initialized and tells the subscribers, once.
    /// </summary>
    /// <summary>
    /// Completes when the machine's start-up is done; the agent starts its plugins after it, so nothing is left to wait for.
    /// </summary>
    public Task WaitOnFastStartupAsync(CancellationToken ct) => Task.CompletedTask;

    /// <summary>
    /// Tells the machine's start-up that this plugin's start-up reads are done; as above, nothing waits for it.
    /// </summary>
    public Task DoneAsync(CancellationToken ct) => Task.CompletedTask;

    public void SignalInitialization()
    {
        if (!_initialized.TrySetResult())
        {
            return;
        }

        _log?.Debug($"{_owner?.GetType().Name} is initialized");
        InitializationStateNotification?.Invoke(_owner, new InitializationStateEventArgs(InitializationState.Initialized));
    }

    /// <summary>
    /// Completes when the plugin is initialized.
    /// </summary>
    public Task WaitForStartAsync(CancellationToken ct) => _initialized.Task.WaitAsync(ct);

    /// <summary>
    /// Blocks until the plugin is initialized.
    /// </summary>
    public void WaitForStart(CancellationToken ct) => _initialized.Task.Wait(ct);
}
