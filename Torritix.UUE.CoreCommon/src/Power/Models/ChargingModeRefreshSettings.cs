/*
 * Holds one settable setting name as a string and is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Power.Models;

[ExcludeFromCodeCoverage]
public class ChargingModeRefreshSettings
{
    public string SettingName { get; set; }
}
