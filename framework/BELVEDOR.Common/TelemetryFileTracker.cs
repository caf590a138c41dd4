using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Torritix.Client.Framework.Common;

namespace BELVEDOR.Common.Helpers
{
    public enum TelemetryParseResponse
    {
        Unknown,
        Consent,
        NoConsent,
    }

    /// <summary>
    /// The telemetry consent the installers recorded: JSON files ({"ConsentConfirmed": true|false}) in the
    /// telemetry folder (by default %ProgramData%\Torritix\Telemetry); the newest readable file decides.
    /// </summary>
    public static class TelemetryFileTracker
    {
        public static string DefaultFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "Telemetry");

        public static TelemetryParseResponse ParseTelemetryFiles(ILog log, string? folder)
        {
            folder ??= DefaultFolder;
            if (!Directory.Exists(folder))
            {
                log?.Info($"{nameof(ParseTelemetryFiles)}: {folder} not found");
                return TelemetryParseResponse.Unknown;
            }

            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*.json").OrderByDescending(f => f.LastWriteTimeUtc))
            {
                try
                {
                    if (JObject.Parse(File.ReadAllText(file.FullName))["ConsentConfirmed"]?.Value<bool>() is bool consent)
                    {
                        return consent ? TelemetryParseResponse.Consent : TelemetryParseResponse.NoConsent;
                    }
                }
                catch (Exception ex)
                {
                    log?.Error(ex, $"{nameof(ParseTelemetryFiles)}: {file.Name} unreadable");
                }
            }

            return TelemetryParseResponse.Unknown;
        }
    }
}
