/*
 * Preference shape serialised with Newtonsoft.Json, holding only the confirmed-consent flag.
 */
using Newtonsoft.Json;

namespace BELVEDOR.TelemetryConsentPlugin
{
    internal class TelemetryConsentPreference
    {
        [JsonProperty]
        public bool ConsentConfirmed { get; set; }
    }
}
