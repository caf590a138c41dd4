// Stands in for the vendor's freefall sensor, a WinRT custom sensor (Windows.Devices.Sensors.Custom) that 013's freefall
// collector reads: the vendor's sensor interface id and reading property keys are not held here, so no sensor is ever
// found (CreateAsync gives null) and the collector reports the sensor as not present. Compiled into 013's project,
// beside the ICustomSensor interfaces it declares.
using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Devices;

/// <summary>One freefall transition reported by the sensor.</summary>
internal class FreefallReading
{
    public FreefallSensorStatus Status { get; init; }
    public DateTimeOffset Timestamp { get; init; }
    public TimeSpan Duration { get; init; }
}

internal sealed class FreefallSensor : IDisposable
{
    private readonly ICustomSensor _sensor;

    private FreefallSensor(ICustomSensor sensor) => _sensor = sensor;

    /// <summary>The freefall sensor of this machine, or null when there is none.</summary>
    public static Task<FreefallSensor> CreateAsync(IDtpLog log, CancellationToken ct)
    {
        log.Info("No freefall custom sensor is known on this machine.");
        return Task.FromResult<FreefallSensor>(null);
    }

    public string Manufacturer { get; }
    public string Model { get; }
    public uint AccelerometerOdr { get; }
    public uint Threshold { get; }
    public uint ConfiguredDuration { get; }

    public TimeSpan MinimumReportInterval => TimeSpan.FromMilliseconds(_sensor.MinimumReportInterval);

    public TimeSpan ReportInterval
    {
        get => TimeSpan.FromMilliseconds(_sensor.ReportInterval);
        set => _sensor.ReportInterval = (uint)value.TotalMilliseconds;
    }

    public event EventHandler<FreefallReading> ReadingChanged;

    public ICustomSensorReading GetCurrentReading() => _sensor.GetCurrentReading();

    public void Dispose()
    {
        ReadingChanged = null;
    }
}
