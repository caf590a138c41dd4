using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

/// <summary>
/// The DTP log: writes through the agent's log of the given id (the Client Framework ILog), or to
/// System.Diagnostics.Trace when no agent runs in this process.
/// </summary>
public class DtpLog : IDtpLog
{
    private readonly ILog _log;
    private readonly string _logId;

    private DtpLog(string logId, ILog log)
    {
        _logId = logId;
        _log = log;
    }

    public static IDtpLog Create(string logId) => new DtpLog(logId, AgentInstance.Current?.CreateLog(logId));

    public ILog DcfLog => _log;

    public IDtpLog Write(LogLevel logLevel, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
    {
        var text = $"[{Path.GetFileName(file)}:{line} {member}] {msg}";
        if (_log == null)
        {
            System.Diagnostics.Trace.WriteLine($"{logLevel} {_logId} {text}");
            return this;
        }

        switch (logLevel)
        {
            case LogLevel.Verbose:
            case LogLevel.Trace:
                _log.Trace(text);
                break;
            case LogLevel.Debug:
                _log.Debug(text);
                break;
            case LogLevel.Info:
                _log.Info(text);
                break;
            case LogLevel.Warning:
                _log.Warning(text);
                break;
            default:
                _log.Error(text);
                break;
        }

        return this;
    }

    private IDtpLog Write(LogLevel level, Exception ex, string msg, int line, string file, string member)
        => Write(level, string.IsNullOrEmpty(msg) ? ex?.ToString() : $"{msg}{Environment.NewLine}{ex}", line, file, member);

    public IDtpLog Verbose(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Verbose, msg, line, file, member);
    public IDtpLog Verbose(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Verbose, ex, msg, line, file, member);
    public IDtpLog Verbose(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Verbose, ex, null, line, file, member);
    public IDtpLog Trace(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Trace, msg, line, file, member);
    public IDtpLog Trace(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Trace, ex, msg, line, file, member);
    public IDtpLog Trace(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Trace, ex, null, line, file, member);
    public IDtpLog Debug(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Debug, msg, line, file, member);
    public IDtpLog Debug(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Debug, ex, msg, line, file, member);
    public IDtpLog Debug(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Debug, ex, null, line, file, member);
    public IDtpLog Info(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Info, msg, line, file, member);
    public IDtpLog Info(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Info, ex, msg, line, file, member);
    public IDtpLog Info(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Info, ex, null, line, file, member);
    public IDtpLog Warning(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Warning, msg, line, file, member);
    public IDtpLog Warning(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Warning, ex, msg, line, file, member);
    public IDtpLog Warning(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Warning, ex, null, line, file, member);
    public IDtpLog Error(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Error, msg, line, file, member);
    public IDtpLog Error(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Error, ex, msg, line, file, member);
    public IDtpLog Error(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Error, ex, null, line, file, member);
    public IDtpLog Fatal(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Fatal, msg, line, file, member);
    public IDtpLog Fatal(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Fatal, ex, msg, line, file, member);
    public IDtpLog Fatal(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => Write(LogLevel.Fatal, ex, null, line, file, member);
}

/// <summary>
/// Log calls about one datatype: the line starts with the datatype's id.
/// </summary>
public static class DtpLogDatatypeExtensions
{
    public static IDtpLog Verbose(this IDtpLog log, DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Verbose, $"{datatypeId}: {msg}", line, file, member);
    public static IDtpLog Trace(this IDtpLog log, DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Trace, $"{datatypeId}: {msg}", line, file, member);
    public static IDtpLog Debug(this IDtpLog log, DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Debug, $"{datatypeId}: {msg}", line, file, member);
    public static IDtpLog Debug(this IDtpLog log, DatatypeId datatypeId, Exception ex, string msg = "", [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Debug, $"{datatypeId}: {msg} {ex}", line, file, member);
    public static IDtpLog Info(this IDtpLog log, DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Info, $"{datatypeId}: {msg}", line, file, member);
    public static IDtpLog Warning(this IDtpLog log, DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Warning, $"{datatypeId}: {msg}", line, file, member);
    public static IDtpLog Error(this IDtpLog log, DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "") => log.Write(LogLevel.Error, $"{datatypeId}: {msg}", line, file, member);
}
