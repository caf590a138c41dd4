/*
 * Data model carrying one settable string, the setting name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.VoipApps.Models
{
    [ExcludeFromCodeCoverage]
    public class VoipAppsRefreshSettings
    {
        public string SettingName { get; set; }
    }
}
