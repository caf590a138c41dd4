using System;
using Windows.Devices.Sensors.Custom;

using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Torritix.TechHub.Devices;

// Basically the API exposed by winmd is a small version of the downloadable driver header file
// This enum is extracted from the header file to complete the API exposed in winmd
[Flags]
internal enum FreefallInterruptionStatus : uint
{
    /// <summary>
    /// These are bit flags, so the two values can be set together.
    /// </summary>
    Freefall = 0x00000001,
    WakeUp = 0x00000002,
}

/// <summary>
/// Enum extracted from the header file, not in the winmd
/// </summary>
internal enum FreefallSensorStatus : uint
{
    /// <summary>
    /// Ended is zero, so a status field that was never set reads as Ended.
    /// </summary>
    Ended = 0x00000000,
    Starting = 0x00000001,
}


public interface ICustomSensor
{
    string DeviceId { get; }

    uint MaxBatchSize { get; }

    /// <summary>
    /// Treated as the lower bound of ReportInterval. Its unit is not stated here.
    /// </summary>
    uint MinimumReportInterval { get; }

    /// <summary>
    /// Per the collector, assigning zero switches reporting off.
    /// </summary>
    uint ReportInterval { get; set; }

    uint ReportLatency { get; set; }

    /// <summary>
    /// Event delivering the latest sensor reading
    /// </summary>
    event Windows.Foundation.TypedEventHandler<ICustomSensor, ICustomSensorReadingChangedEventArgs> ReadingChanged;

    /// <summary>
    /// Get the latest sensor reading
    /// </summary>
    ICustomSensorReading GetCurrentReading();
}

public interface ICustomSensorReading
{
    /// <summary>
    /// Null when the reading carries no performance counter value.
    /// </summary>
    TimeSpan? PerformanceCount { get; }

    IReadOnlyDictionary<string, object> Properties { get; }

    DateTimeOffset Timestamp { get; }
}

public interface ICustomSensorReadingChangedEventArgs
{
    ICustomSensorReading Reading { get; }
}
