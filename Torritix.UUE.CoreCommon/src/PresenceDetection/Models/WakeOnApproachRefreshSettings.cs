/*
 * Holds one settable setting name as a string and is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.PresenceDetection.Models;

[ExcludeFromCodeCoverage]
public class WakeOnApproachRefreshSettings
{
    public string SettingName { get; set; }
}
