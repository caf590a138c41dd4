/*
 * Routes TraceSource output into an IDtpLog through one of three limiters chosen per source: a
 * pass-through, an error suppressor that collapses runs of identical Error messages, or a throttle
 * that caps messages per time window. TraceSourceWrapper swaps the default listener for
 * CustomTraceListener, which maps trace event types to LogLevel and hands every message to its
 * limiter's Write. Both stateful limiters keep their counters under a private lock shared with a
 * one-shot System.Timers.Timer, whose Elapsed handler flushes pending state if no further message
 * arrives in time.
 */
using System.Timers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>
/// Base for the limiters; subclasses decide what reaches WriteToLog, which drops output silently
/// when no logger was supplied.
/// </summary>
internal abstract class LogLimiter(IDtpLog? logger)
{
    private readonly IDtpLog? _logger = logger;

    public abstract void Write(LogLevel level, string message);
    protected void WriteToLog(LogLevel level, string message) => _logger?.Write(level, message);
}

internal class PassthroughLogger(IDtpLog? logger) : LogLimiter(logger)
{
    public override void Write(LogLevel level, string message)
    {
        WriteToLog(level, message);
    }
}

/// <summary>
/// Collapses consecutive identical Error messages into one line with a suppressed count; any other
/// level or a different error text first flushes and resets the pending run.
/// </summary>
internal class ErrorSuppressor : LogLimiter
{
    /// <summary>
    /// Seconds, used both as the timer period and as the age after which the next error forces a
    /// flush.
    /// </summary>
    private int _intervalLength = 60;
    private readonly System.Timers.Timer _flushTimer = new();
    // ReSharper disable once InconsistentNaming
    private readonly object _sync = new();
    private string? _lastMessage;
    private DateTime _lastFlushedTime;
    private int _totalDuplicatedNumber;
    private int _cachedDuplicatedNumber;
    /// <summary>
    /// Number of cached duplicates that triggers an immediate flush; Reset sets it to 1 and Flush
    /// may raise it tenfold.
    /// </summary>
    private int _maxCachedNumber;
    private const int MaxCachedTimeInSecond = 60;

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once UnusedMember.Global
    internal void SetInterval(int interval)
    {
        _intervalLength = interval;
        // Timer.Interval is in milliseconds, so the seconds value is multiplied by 1000.
        _flushTimer.Interval = _intervalLength * 1000;
    }

    private void Flush()
    {
        if (_cachedDuplicatedNumber > 0)
        {
            // A single cached error is logged as is; ten cached duplicates become "msg (10 errors
            // suppressed)".
            var vm = (_cachedDuplicatedNumber == 1) ?
                _lastMessage : $"{_lastMessage} ({_cachedDuplicatedNumber} errors suppressed)";
            WriteToLog(LogLevel.Error, vm!);
            // The threshold rises tenfold once the run's total reaches three times it: with
            // threshold 1 the first three identical errors each flush at once and the third (total
            // 3, not below 3) raises it to 10; duplicates then flush every 10 until total 33
            // raises it to 100, unless the timer or the age check flushes earlier.
            _maxCachedNumber = (_totalDuplicatedNumber < (_maxCachedNumber * 3)) ? _maxCachedNumber : _maxCachedNumber * 10;
            _lastFlushedTime = DateTime.Now;
            _cachedDuplicatedNumber = 0;
            // Disabling the one-shot timer lets the next cached error start a full new interval.
            _flushTimer.Enabled = false;
        }
    }

    private void Reset()
    {
        // MinValue marks "never flushed", which disables the age check in Write until the first
        // flush of a run.
        _lastFlushedTime = DateTime.MinValue;
        _lastMessage = null;
        _totalDuplicatedNumber = 0;
        _cachedDuplicatedNumber = 0;
        _maxCachedNumber = 1;
    }

    // ReSharper disable once InconsistentNaming
    private void FlushTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        // Elapsed runs on a thread-pool thread, so it takes the same lock as Write before touching
        // the counters.
        lock (_sync)
        {
            Flush();
        }
    }

    public ErrorSuppressor(IDtpLog? logger) : base(logger)
    {
        _flushTimer.Elapsed += FlushTimerElapsed;
        _flushTimer.Interval = _intervalLength * 1000;
        _flushTimer.AutoReset = false;
        _flushTimer.Enabled = false;
        Reset();
    }

    public override void Write(LogLevel level, string message)
    {
        lock (_sync)
        {
            // Non-error messages pass straight through, but a pending error run is flushed first
            // so the log keeps its order.
            if (level != LogLevel.Error)
            {
                if (_lastMessage != null)
                {
                    Flush();
                    Reset();
                }
                WriteToLog(level, message);
                return;
            }

            // A different error text ends the current run; its count is written before the new
            // message starts a fresh run.
            if ((_lastMessage != null) && (message != _lastMessage))
            {
                Flush();
                Reset();
            }

            _lastMessage ??= message;

            _totalDuplicatedNumber++;
            _cachedDuplicatedNumber++;

            // The timer is only started, not restarted, so a run that keeps arriving is still
            // flushed one interval after its first cached error.
            if (!_flushTimer.Enabled)
            {
                _flushTimer.Enabled = true;
            }

            // Flushes when the cache reaches the threshold, or when the last flush is at least one
            // interval old, so a slow trickle of duplicates is reported without waiting for the
            // timer.
            if ((_cachedDuplicatedNumber >= _maxCachedNumber) ||
                ((_lastFlushedTime != DateTime.MinValue) &&
                 ((DateTime.Now - _lastFlushedTime).TotalSeconds >= _intervalLength)))
            {
                Flush();
            }
        }
    }
}

/// <summary>
/// Passes at most _maxNumber messages of any level per window of _intervalLength seconds and counts
/// the rest; at window end one Info line reports the dropped count. With 100 and 60, 150 messages
/// inside a minute give 100 written lines plus "source: ... 50 message(s) discarded".
/// </summary>
internal class LogThrottle : LogLimiter
{
    private int _intervalLength;
    private readonly int _maxNumber;
    private int _outputtedNumber;
    private int _totalNumber;
    private DateTime _intervalStartTime;
    private readonly System.Timers.Timer _flushTimer = new();
    // ReSharper disable once InconsistentNaming
    private readonly object _sync = new();
    private readonly string _sourceName;

    public LogThrottle(string sourceName, IDtpLog? logger, int maxNumber, int intervalLength) : base(logger)
    {
        _sourceName = sourceName;
        _maxNumber = maxNumber;
        _intervalLength = intervalLength;
        _totalNumber = 0;
        _outputtedNumber = 0;
        _intervalStartTime = DateTime.MinValue;
        _flushTimer.Elapsed += FlushTimerElapsed;
        _flushTimer.Interval = _intervalLength * 1000;
        _flushTimer.AutoReset = false;
        _flushTimer.Enabled = false;
    }

    internal void SetInterval(int interval)
    {
        _intervalLength = interval;
        _flushTimer.Interval = _intervalLength * 1000;
    }

    private void Flush()
    {
        var discarded = _totalNumber - _outputtedNumber;
        if (discarded > 0)
        {
            var vm = $"{_sourceName}: ... {discarded} message(s) discarded";
            WriteToLog(LogLevel.Info, vm);
        }
        // Clearing the start time makes the next Write open a new window and restart the timer.
        _intervalStartTime = DateTime.MinValue;
        _flushTimer.Enabled = false;
        _totalNumber = 0;
        _outputtedNumber = 0;
    }

    // ReSharper disable once InconsistentNaming
    private void FlushTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        lock (_sync)
        {
            Flush();
        }
    }

    public override void Write(LogLevel level, string message)
    {
        lock (_sync)
        {
            // A window older than the interval is closed here as well as by the timer, covering a
            // write that arrives before Elapsed has run.
            if (_intervalStartTime != DateTime.MinValue)
            {
                if ((DateTime.Now - _intervalStartTime).TotalSeconds >= _intervalLength)
                {
                    Flush();
                }
            }
            if (_intervalStartTime == DateTime.MinValue)
            {
                _intervalStartTime = DateTime.Now;
                _flushTimer.Enabled = true;
            }
            // Every message counts toward the total, written or not, so Flush can report the
            // difference.
            _totalNumber++;
            if (_outputtedNumber < _maxNumber)
            {
                WriteToLog(level, message);
                _outputtedNumber++;
            }
        }
    }
}

/// <summary>
/// TraceSource whose only listener forwards to the selected limiter; removing "Default" stops
/// output from also going to the default debug listener.
/// </summary>
public class TraceSourceWrapper : System.Diagnostics.TraceSource
{
    public enum Limiter { None, SuppressError, Throttle }

    private readonly CustomTraceListener _listener;

    // ReSharper disable once UnusedMember.Local
    private void SetInterval(int interval)
    {
        ((_listener._logLimiter as LogThrottle)!)?.SetInterval(interval);
        ((_listener._logLimiter as ErrorSuppressor)!)?.SetInterval(interval);
    }

    public TraceSourceWrapper(string name, System.Diagnostics.SourceLevels level, IDtpLog? log,
        Limiter limiter = Limiter.None) : base(name, level)
    {
        Listeners.Remove("Default");
        Listeners.Add(_listener = new CustomTraceListener(name, log, limiter));
    }


    private class CustomTraceListener : 
        System.Diagnostics.TextWriterTraceListener
    {
        private static readonly Dictionary<System.Diagnostics.TraceEventType, LogLevel> _typeTable = new()
        {
            { System.Diagnostics.TraceEventType.Error, LogLevel.Error },
            { System.Diagnostics.TraceEventType.Information, LogLevel.Info },
            { System.Diagnostics.TraceEventType.Warning, LogLevel.Warning },
            { System.Diagnostics.TraceEventType.Critical, LogLevel.Fatal },
            { System.Diagnostics.TraceEventType.Verbose, LogLevel.Verbose }
        };

        private static LogLevel ToLogMsgType(System.Diagnostics.TraceEventType type)
        {
            // Event types missing from the table, such as Start or Stop, fall back to
            // LogLevel.Trace.
            return !_typeTable.TryGetValue(type, out var level) ? LogLevel.Trace : level;
        }

        public CustomTraceListener(string sourceName, IDtpLog? logger, Limiter limiter)
        {
            // Throttle uses fixed limits of 100 messages per 60 seconds; SuppressError starts with
            // a 60-second interval.
            _logLimiter = limiter switch
            {
                Limiter.Throttle => new LogThrottle(sourceName, logger, 100, 60),
                Limiter.SuppressError => new ErrorSuppressor(logger),
                Limiter.None => new PassthroughLogger(logger),
                _ => throw new ArgumentException("Limiter"),
            };
        }

        internal LogLimiter _logLimiter;

        private void MessageToLog(LogLevel level, string message)
        {
            _logLimiter.Write(level, message);
        }

        /// <summary>
        /// Plain Write and WriteLine carry no event type, so both are logged as Info without a
        /// source prefix.
        /// </summary>
        public override void Write(string? message)
        {
            MessageToLog(LogLevel.Info, message!);
        }

        public override void TraceEvent(System.Diagnostics.TraceEventCache? eventCache, string? source,
            System.Diagnostics.TraceEventType eventType, int id, string? message)
        {
            MessageToLog(ToLogMsgType(eventType), source + ": " + message);
        }

        public override void TraceEvent(System.Diagnostics.TraceEventCache? eventCache, string? source,
            System.Diagnostics.TraceEventType eventType, int id, string? format, params object?[]? args)
        {
            // Formatting uses the invariant culture; a null args array is replaced by an empty
            // one.
            MessageToLog(ToLogMsgType(eventType), source + ": " +
                string.Format(System.Globalization.CultureInfo.InvariantCulture, format!, args ?? Array.Empty<object>()));
        }

        public override void WriteLine(string? message)
        {
            MessageToLog(LogLevel.Info, message!);
        }

        public override void TraceData(System.Diagnostics.TraceEventCache? eventCache, string? source,
            System.Diagnostics.TraceEventType eventType, int id, object? data)
        {
            MessageToLog(ToLogMsgType(eventType), $"{source}: {data}");
        }

        public override void TraceData(System.Diagnostics.TraceEventCache? eventCache, string? source,
            System.Diagnostics.TraceEventType eventType, int id, params object?[]? data)
        {
            // Multiple data items are joined with ", " after the source prefix.
            MessageToLog(ToLogMsgType(eventType), source + ": " + string.Join(", ", data!.Select(i => i!.ToString())));
        }
    }
}
