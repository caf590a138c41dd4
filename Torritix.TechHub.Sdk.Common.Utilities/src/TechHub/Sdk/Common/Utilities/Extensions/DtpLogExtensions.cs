using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>Log entries about one datatype, which name it first.</summary>
public static class DtpLogExtensions
{
    public static IDtpLog Debug(this IDtpLog log, DatatypeId datatypeId, Exception ex) => log.Debug(ex, $"Datatype {datatypeId}");

    public static IDtpLog Debug(this IDtpLog log, DatatypeId datatypeId, string msg) => log.Debug($"Datatype {datatypeId}: {msg}");

    public static IDtpLog Verbose(this IDtpLog log, DatatypeId datatypeId, string msg) => log.Verbose($"Datatype {datatypeId}: {msg}");

    public static IDtpLog Warning(this IDtpLog log, DatatypeId datatypeId, string msg) => log.Warning($"Datatype {datatypeId}: {msg}");
}
