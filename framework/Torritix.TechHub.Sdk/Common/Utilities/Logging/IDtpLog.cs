using System.Runtime.CompilerServices;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging;

/// <summary>
/// The level of a DTP log line.
/// </summary>
public enum LogLevel
{
    Verbose,
    Trace,
    Debug,
    Info,
    Warning,
    Error,
    Fatal
}

/// <summary>
/// A DTP component's log. Every call returns the log so calls chain: <c>_log.Error(msg).Debug(ex)</c>.
/// </summary>
public interface IDtpLog
{
    Torritix.Client.Framework.Common.ILog DcfLog { get; }

    IDtpLog Write(LogLevel logLevel, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");

    IDtpLog Verbose(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Verbose(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Verbose(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Trace(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Trace(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Trace(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Debug(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Debug(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Debug(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Info(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Info(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Info(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Warning(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Warning(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Warning(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Error(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Error(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Error(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Fatal(string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Fatal(Exception ex, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");
    IDtpLog Fatal(Exception ex, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "");

    /// <summary>A line about one datatype, prefixed with its id.</summary>
    IDtpLog Trace(Identifiers.DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
        => Trace($"[{datatypeId}] {msg}", line, file, member);

    IDtpLog Warning(Identifiers.DatatypeId datatypeId, string msg, [CallerLineNumber] int line = 0, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
        => Warning($"[{datatypeId}] {msg}", line, file, member);
}
