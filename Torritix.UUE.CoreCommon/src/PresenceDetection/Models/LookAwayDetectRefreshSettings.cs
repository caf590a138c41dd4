/*
 * Holds one setting name as a settable string, null until assigned.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models
{
    [ExcludeFromCodeCoverage]
    public class LookAwayDetectRefreshSettings
    {
        public string SettingName { get; set; }
    }
}
