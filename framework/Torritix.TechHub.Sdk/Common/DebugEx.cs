using System.Runtime.CompilerServices;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

/// <summary>
/// Debug helpers over a DTP log: traces entry to and exit from a scope.
/// </summary>
public class DebugEx
{
    private readonly IDtpLog? _log;

    public DebugEx()
    {
    }

    public DebugEx(IDtpLog? log) => _log = log;

    /// <summary>
    /// Traces "Entering" now and "Exiting" (with the elapsed time) when the returned scope is disposed.
    /// </summary>
    public IDisposable TraceEntryAndExit([CallerMemberName] string name = "")
    {
        _log?.Trace($"Entering {name}", 0, string.Empty, name);
        var started = System.Diagnostics.Stopwatch.StartNew();
        return new Scope(() => _log?.Trace($"Exiting {name} after {started.ElapsedMilliseconds} ms", 0, string.Empty, name));
    }

    private sealed class Scope(Action onDispose) : IDisposable
    {
        private Action? _onDispose = onDispose;

        public void Dispose() => Interlocked.Exchange(ref _onDispose, null)?.Invoke();
    }
}

/// <summary>
/// Base of classes that carry a <see cref="DebugEx"/> over their log.
/// </summary>
public abstract class DebugExProperty
{
    protected DebugExProperty()
        : this(null)
    {
    }

    protected DebugExProperty(IDtpLog? log) => DebugEx = new DebugEx(log);

    protected DebugEx DebugEx { get; }
}
