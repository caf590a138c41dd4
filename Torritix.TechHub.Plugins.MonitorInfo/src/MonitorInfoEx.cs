using System;
using Torritix.TechHub.Datatypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Pairs a monitor's <see cref="MonitorInfo"/> with its instance and the time it was read.
/// </summary>
public class MonitorInfoEx
{
    public string InstanceId { get; init; }
    public DateTimeOffset CollectionTime { get; init; }
    public MonitorInfo Info { get; init; }
}

/// <summary>
/// A built-in display reading with its instance and the time it was read.
/// </summary>
public class BuiltInDisplayInfoEx
{
    public string InstanceId { get; init; }
    public DateTimeOffset CollectionTime { get; init; }
}
