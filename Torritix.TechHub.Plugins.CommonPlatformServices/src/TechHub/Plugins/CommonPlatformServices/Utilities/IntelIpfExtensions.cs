using Newtonsoft.Json.Linq;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;

/// <summary>
/// Typed reads of IPF data items; with logOnError a failed read is logged and gives null instead of throwing.
/// </summary>
public static class IntelIpfExtensions
{
    public static JToken GetJson(this IIntelIpfClient client, string path, bool logOnError, IDtpLog log)
        => Try(() => client.GetJson(path), path, logOnError, log);

    public static T? GetValue<T>(this IIntelIpfClient client, string path, bool logOnError, IDtpLog log) where T : struct
        => client.GetJson(path, logOnError, log)?.AsType<T>(logOnError, log);

    public static string GetString(this IIntelIpfClient client, string path, bool logOnError, IDtpLog log)
        => client.GetJson(path, logOnError, log)?.ToString();

    public static IEnumerable<JToken> GetArray(this IIntelIpfClient client, string path, bool logOnError, IDtpLog log)
        => client.GetJson(path, logOnError, log) as JArray;

    public static JToken GetProperty(this JToken element, string name, bool logOnError, IDtpLog log)
        => Try(() => element[name], name, logOnError, log);

    public static T? AsType<T>(this JToken token, bool logOnError, IDtpLog log) where T : struct
        => Try<T?>(() => token.ToObject<T>(), token.Path, logOnError, log);

    private static T Try<T>(Func<T> read, string path, bool logOnError, IDtpLog log)
    {
        try
        {
            return read();
        }
        catch (Exception e) when (logOnError)
        {
            log?.Error($"failed to read IPF data item '{path}': {e.Message}");
            return default;
        }
    }
}
