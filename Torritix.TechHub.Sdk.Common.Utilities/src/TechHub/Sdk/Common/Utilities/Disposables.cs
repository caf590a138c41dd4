using Torritix.TechHub.Sdk.Common.PluginInterfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities;

/// <summary>
/// Runs an action once, when disposed; an exception from the action is logged when a log is given.
/// </summary>
public sealed class Disposable : IDisposable
{
    private Action? _onDispose;
    private readonly IDtpLog? _log;

    public Disposable(Action onDispose) => _onDispose = onDispose;

    public Disposable(Action onDispose, IDtpLog? log)
        : this(onDispose)
        => _log = log;

    public void Dispose()
    {
        var action = Interlocked.Exchange(ref _onDispose, null);
        if (action == null)
        {
            return;
        }

        if (_log == null)
        {
            action();
            return;
        }

        try
        {
            action();
        }
        catch (Exception e)
        {
            _log.Error(e, "Dispose action failed");
        }
    }
}

/// <summary>
/// A disposable handed over JSON-RPC: disposing it runs the server-side action once.
/// </summary>
public sealed class MarshalableDisposable : IMarshalableDisposable
{
    private Action? _onDispose;

    public MarshalableDisposable(Action onDispose) => _onDispose = onDispose;

    public void Dispose() => Interlocked.Exchange(ref _onDispose, null)?.Invoke();
}
