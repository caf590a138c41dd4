/*
 * Adapts one ADLX GPU handle to the GpuInfo contract. The constructor reads the fixed identity
 * data (name, vendor/device/subsystem IDs, bus number) and the fan-speed range once. It also
 * obtains the monitoring service and the supported-metrics object that every sensor property
 * depends on. Sensor properties call RefreshMetrics, which keeps one shared metrics snapshot for
 * about 10 ms, and then check the matching support flag before reading. A missing service, an
 * unsupported metric or a failed call yields null rather than an exception.
 */
using AMDDeviceLibraryExtra;

namespace AmdCommonLibrary;

internal sealed class AmdGpuInfoX : GpuInfo
{
    private readonly AMDDeviceLibraryExtra.Library _lib;
    private readonly AMDDeviceLibraryExtra.ADLXGPU _gpu;
    private readonly AMDDeviceLibraryExtra.ADLXPerformanceMonitoringServices _monitoring;
    private readonly AMDDeviceLibraryExtra.ADLXGPUMetricsSupport _metricsSupport;
    /// <summary>
    /// Static, so every instance shares the logger passed to the most recent constructor.
    /// </summary>
    private static Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog _log;
    /// <summary>
    /// Cached snapshot from GetCurrentGPUMetrics; null before the first refresh and after a failed
    /// fetch.
    /// </summary>
    private AMDDeviceLibraryExtra.ADLXGPUMetrics _metrics;
    private int _metricsTickCount;
    /// <summary>
    /// Filled only in the constructor; stays all zero when the fan range is unavailable, and
    /// GetFanSpeedInfo reports it as is.
    /// </summary>
    private readonly (
        (int MinRpm, int MaxRpm) Rpm,
        (int MinPercent, int MaxPercent) Percent
        ) _fanSpeed;

    public AmdGpuInfoX(AMDDeviceLibraryExtra.Library lib, AMDDeviceLibraryExtra.ADLXGPU gpu, Torritix.TechHub.Sdk.Common.Utilities.Logging.IDtpLog log)
    {
        _metricsTickCount = Environment.TickCount;

        _lib = lib;
        _gpu = gpu;
        _log = log;

        // With a null library the ?. skips the call, leaving _monitoring and then _metricsSupport
        // null, which every property treats as unavailable.
        _ = _lib?.GetPerformanceMonitoringServices(out _monitoring);
        _ = _monitoring?.GetSupportedGPUMetrics(_gpu, out _metricsSupport);

        if (gpu.Name(out string deviceName) == ADLXResults.ADLX_OK) { this.Name = deviceName; }
        this.Manufacturer = "AMD";
        // The && chain stops at the first failing ID query, so DeviceId is set only when all four
        // succeed.
        if (gpu.VendorId(out string v) == ADLXResults.ADLX_OK &&
            gpu.DeviceId(out string d) == ADLXResults.ADLX_OK &&
            gpu.SubSystemVendorId(out string s) == ADLXResults.ADLX_OK &&
            gpu.SubSystemId(out string i) == ADLXResults.ADLX_OK) { this.DeviceId = $"{v} {d} - {s} {i}"; }
        if (gpu.PhysicalLocation(out int busNumber, out _, out _) == ADLXResults.ADLX_OK) { this.BusNumber = busNumber; }
        this.PowerUnit = "W";

        if (_metricsSupport?.GetGPUFanSpeedRange(out var fanSpeedMinRpm, out var fanSpeedMaxRpm) == ADLXResults.ADLX_OK)
        {
            _fanSpeed.Rpm.MinRpm = fanSpeedMinRpm;
            _fanSpeed.Rpm.MaxRpm = fanSpeedMaxRpm;
            if (_fanSpeed.Rpm.MaxRpm > 0)
            {
                // Integer division: a range of 500 to 3000 RPM gives 500*100/3000 = 16 percent as
                // the minimum; the MaxRpm > 0 check avoids dividing by zero.
                _fanSpeed.Percent.MinPercent = (_fanSpeed.Rpm.MinRpm * 100) / _fanSpeed.Rpm.MaxRpm;
                _fanSpeed.Percent.MaxPercent = 100;
            }
        }
    }

    /// <summary>
    /// Fetches a new snapshot when none is held or more than 10 ticks have passed, disposing the
    /// old one first. It returns true in every case so it can lead the &amp;&amp; chains below. A
    /// failed fetch leaves _metrics null, so the next call tries again.
    /// </summary>
    private bool RefreshMetrics()
    {
        var tc = Environment.TickCount;
        if (_metrics == null || (tc - _metricsTickCount) > 10)
        {
            _metrics?.Dispose();
            _metrics = null;
            if (_monitoring?.GetCurrentGPUMetrics(_gpu, out var m) == ADLXResults.ADLX_OK) { _metrics = m; }
            _metricsTickCount = tc;
        }
        return true;
    }

    /// <summary>
    /// The range is queried on every read, not cached.
    /// </summary>
    public override decimal? MaxFrequency => (_metricsSupport?.GetGPUClockSpeedRange(out _, out var maxClockSpeed) == ADLXResults.ADLX_OK) ? maxClockSpeed : null;
    public override decimal? MinFrequency => (_metricsSupport?.GetGPUClockSpeedRange(out var minClockSpeed, out _) == ADLXResults.ADLX_OK) ? minClockSpeed : null;
    public override decimal? Frequency => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUClockSpeed(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUClockSpeed(out var currentClockSpeed) == ADLXResults.ADLX_OK) ? currentClockSpeed : null;
    /// <summary>
    /// The raw reading is divided by 1000, so 1050 becomes 1.050.
    /// </summary>
    public override decimal? Voltage => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUVoltage(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUVoltage(out var currentVoltage) == ADLXResults.ADLX_OK) ? currentVoltage / 1000.0M : null;
    public override int? Temperature => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUTemperature(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUTemperature(out var currentTemp) == ADLXResults.ADLX_OK) ? (int?)currentTemp : null;
    public override int? Utilization => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUUsage(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUUsage(out var currentUsage) == ADLXResults.ADLX_OK) ? (int?)currentUsage : null;
    public override int? Power => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUPower(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUPower(out var currentPower) == ADLXResults.ADLX_OK) ? (int?)currentPower : null;
    public override decimal? MemoryFrequency => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUVRAMClockSpeed(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUVRAMClockSpeed(out var currentVRAMClockSpeed) == ADLXResults.ADLX_OK) ? currentVRAMClockSpeed : null;
    public override decimal? MinMemoryFrequency => (_metricsSupport?.GetGPUVRAMClockSpeedRange(out var minVramClockSpeed, out _) == ADLXResults.ADLX_OK) ? minVramClockSpeed : null;
    /// <summary>
    /// Scales the current RPM against the constructor's maximum with integer division: 1500 of 3000
    /// RPM gives 50. The leading MaxRpm &gt; 0 test skips the refresh and avoids dividing by zero.
    /// </summary>
    public override int? FanSpeedPercent => (_fanSpeed.Rpm.MaxRpm > 0 && RefreshMetrics() && _metricsSupport?.IsSupportedGPUFanSpeed(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUFanSpeed(out var r) == ADLXResults.ADLX_OK) ? ((r * 100) / _fanSpeed.Rpm.MaxRpm) : null;
    public override int? FanSpeedRpm => (RefreshMetrics() && _metricsSupport?.IsSupportedGPUFanSpeed(out var s) == ADLXResults.ADLX_OK && s && _metrics?.GPUFanSpeed(out var r) == ADLXResults.ADLX_OK) ? r : null;


    public override void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
    {
        var (minRpm, maxRpm) = this._fanSpeed.Rpm;
        var (minPercent, maxPercent) = this._fanSpeed.Percent;
        rpmMin = minRpm;
        rpmMax = maxRpm;
        percentMin = minPercent;
        percentMax = maxPercent;
    }
}
