/*
 * Holds one mutable setting name, which stays null until a caller assigns it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Network.Models;

[ExcludeFromCodeCoverage]
public class NetworkRefreshSettings
{
    public string SettingName { get; set; }
}
