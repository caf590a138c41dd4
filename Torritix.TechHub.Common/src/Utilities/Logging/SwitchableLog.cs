/*
 * Routes each logging call to one of two wrapped loggers, chosen per call by a caller-supplied
 * predicate: true selects the second logger and false the first. Each public method runs the
 * selection first and stores the choice in a per-thread slot. It then forwards the message with
 * the caller's line, file and member, and returns the wrapper itself so chained calls are routed
 * again. Because the choice is held per thread, threads that get different predicate results keep
 * separate selections between choosing and writing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.Logging;

public class SwitchableLog : DebugExProperty, IDtpLog
{
    #region Fieldes

    /// <summary>
    /// Chosen when the predicate returns false; also the constructing thread's first value.
    /// </summary>
    private IDtpLog _logger1;
    /// <summary>
    /// Chosen when the predicate returns true.
    /// </summary>
    private IDtpLog _logger2;
    /// <summary>
    /// Each thread sees its own value. A thread that has never called a log method holds null,
    /// which a log call never reads because every public method assigns the slot first.
    /// </summary>
    private readonly ThreadLocal<IDtpLog> _currentLoggerPerThread = new();
    private IDtpLog _currentLogger { get => _currentLoggerPerThread.Value; set => _currentLoggerPerThread.Value = value; }
    /// <summary>
    /// Evaluated once on every log call, under syncObj, so its cost is paid per message and two
    /// threads never run it at the same time through this instance.
    /// </summary>
    private Func<bool> _predicate;
    /// <summary>
    /// Held only while the predicate runs and its result is stored; the forwarding call that
    /// follows runs outside the lock.
    /// </summary>
    private object syncObj = new();

    #endregion

    #region Constructors

    /// <summary>
    /// Suitable as the predicate argument: with it, messages logged while the current user is not
    /// the system account go to the second logger, and those in system context go to the first.
    /// </summary>
    public static bool SwitchWhenNotSystemContext() => !UserImpersonator.GetCurrentUser().IsSystem;
    public SwitchableLog(IDtpLog logger1, IDtpLog logger2, Func<bool> predicate)
    {
        _logger1 = logger1;
        _logger2 = logger2;
        // Default for the constructing thread until its first log call. Every public method re-evaluates the predicate before
        // using this field, so this initial value is never the one a message is written with.
        _currentLogger = _logger1;
        _predicate = predicate;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Picks the target for the calling thread only. Example: if the predicate returns true on
    /// thread A, A's slot becomes _logger2, while thread B keeps its last choice until its own next
    /// call.
    /// </summary>
    private void SetLoggerByPredicator()
    {
        lock (syncObj)
        {
            // If the predicate throws, the exception propagates out of the public log method,
            // nothing is written, and the thread's previous choice stays.
            _currentLogger = _predicate() ? _logger2 : _logger1;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The caller attributes capture the site that called this wrapper. Passing them explicitly
    /// onward keeps the inner logger from recording this class as the source.
    /// </summary>
    public IDtpLog Debug(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Debug(msg, line, file, member);
        // Returning this rather than the inner logger's result means a chain such as
        // log.Debug(a).Error(b) evaluates the predicate again before b is written.
        return this;
    }
    public IDtpLog Debug(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Debug(ex, msg, line, file, member);
        return this;
    }

    public IDtpLog Debug(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        // string.Empty fills the missing message so the inner exception-and-message overload can
        // be used; the same pattern appears in every exception-only overload below.
        _currentLogger.Debug(ex, string.Empty, line, file, member);
        return this;
    }
    public IDtpLog Error(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Error(msg, line, file, member);
        return this;
    }

    public IDtpLog Error(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Error(ex, msg, line, file, member);
        return this;
    }

    public IDtpLog Error(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Error(ex, string.Empty, line, file, member);
        return this;
    }
    /// <summary>
    /// Each level method differs only in the inner method it calls. Each repeats the selection
    /// because the predicate's answer may change between calls.
    /// </summary>
    public IDtpLog Fatal(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Fatal(msg, line, file, member);
        return this;
    }

    public IDtpLog Fatal(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Fatal(ex, msg, line, file, member);
        return this;
    }
    public IDtpLog Fatal(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Fatal(ex, string.Empty, line, file, member);
        return this;
    }
    public IDtpLog Info(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Info(msg, line, file, member);
        return this;
    }

    public IDtpLog Info(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Info(ex, msg, line, file, member);
        return this;
    }

    public IDtpLog Info(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Info(ex, string.Empty, line, file, member);
        return this;
    }
    public IDtpLog Trace(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Trace(msg, line, file, member);
        return this;
    }
    public IDtpLog Trace(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Trace(ex, msg, line, file, member);
        return this;
    }

    public IDtpLog Trace(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Trace(ex, string.Empty, line, file, member);
        return this;
    }
    public IDtpLog Verbose(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Verbose(msg, line, file, member);
        return this;
    }

    public IDtpLog Verbose(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Verbose(ex, msg, line, file, member);
        return this;
    }

    public IDtpLog Verbose(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Verbose(ex, string.Empty, line, file, member);
        return this;
    }
    public IDtpLog Warning(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Warning(msg, line, file, member);
        return this;
    }

    public IDtpLog Warning(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Warning(ex, msg, line, file, member);
        return this;
    }

    public IDtpLog Warning(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        SetLoggerByPredicator();
        _currentLogger.Warning(ex, string.Empty, line, file, member);
        return this;
    }

    /// <summary>
    /// Neither wrapped logger's underlying log is exposed; reading this property through IDtpLog
    /// always throws NotSupportedException.
    /// </summary>
    Torritix.Client.Framework.Common.ILog IDtpLog.DcfLog => throw new NotSupportedException();

    /// <summary>
    /// Explicit implementation, so only callers holding an IDtpLog reference reach it. It follows
    /// the same select-then-forward order as the level methods and passes the level through
    /// unchanged.
    /// </summary>
    IDtpLog IDtpLog.Write(LogLevel logLevel, string msg, int line, string file, string member)
    {
        SetLoggerByPredicator();
        _currentLogger.Write(logLevel, msg, line, file, member);
        return this;
    }

    #endregion
}
