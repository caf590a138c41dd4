/*
 * Holds one index, fixed at construction through the primary constructor, and is excluded from
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CoreCommon.Power.Models;

[ExcludeFromCodeCoverage]
public class BatteryInfoRefreshSettings(int selectedIndex)
{
    public int Selectedindex { get; } = selectedIndex;
}
