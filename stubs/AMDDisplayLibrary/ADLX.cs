// Stands in for the managed binding over AMD's Device Library eXtra (ADLX, amdadlx64.dll) that 089's LibManager and
// AmdGpuInfoX read GPUs and their metrics through. ADLX hands out its objects as interfaces (declared here with the
// members 089 calls); the binding that reaches them is not here, so Initialize reports ADLX as not initialized and
// LibManager goes on to ADL.
using System;

namespace AMDDeviceLibraryExtra;

public enum ADLXResults
{
    ADLX_OK = 0,
    ADLX_FAIL = 3,
    ADLX_NOT_SUPPORTED = 12,
}

public enum ADLXGPUType
{
    GPUTYPE_UNDEFINED = 0,
    GPUTYPE_INTEGRATED = 1,
    GPUTYPE_DISCRETE = 2,
}

public class Library
{
    public bool Initialize() => false;

    public ADLXResults GetGPUs(out ADLXGPUList gpus)
    {
        gpus = null;
        return ADLXResults.ADLX_FAIL;
    }

    public ADLXResults GetPerformanceMonitoringServices(out ADLXPerformanceMonitoringServices services)
    {
        services = null;
        return ADLXResults.ADLX_FAIL;
    }
}

public interface ADLXGPUList : IDisposable
{
    uint Begin();
    uint End();
    ADLXResults At(uint location, out ADLXGPU gpu);
}

public interface ADLXGPU : IDisposable
{
    ADLXResults Name(out string name);
    ADLXResults VendorId(out string vendorId);
    ADLXResults DeviceId(out string deviceId);
    ADLXResults SubSystemVendorId(out string subSystemVendorId);
    ADLXResults SubSystemId(out string subSystemId);
    ADLXResults PhysicalLocation(out int bus, out int device, out int function);
    ADLXResults Type(out ADLXGPUType type);
}

public interface ADLXPerformanceMonitoringServices : IDisposable
{
    ADLXResults GetSupportedGPUMetrics(ADLXGPU gpu, out ADLXGPUMetricsSupport support);
    ADLXResults GetCurrentGPUMetrics(ADLXGPU gpu, out ADLXGPUMetrics metrics);
}

public interface ADLXGPUMetricsSupport : IDisposable
{
    ADLXResults IsSupportedGPUClockSpeed(out bool supported);
    ADLXResults IsSupportedGPUVoltage(out bool supported);
    ADLXResults IsSupportedGPUTemperature(out bool supported);
    ADLXResults IsSupportedGPUUsage(out bool supported);
    ADLXResults IsSupportedGPUPower(out bool supported);
    ADLXResults IsSupportedGPUVRAMClockSpeed(out bool supported);
    ADLXResults IsSupportedGPUFanSpeed(out bool supported);
    ADLXResults GetGPUClockSpeedRange(out int minMHz, out int maxMHz);
    ADLXResults GetGPUVRAMClockSpeedRange(out int minMHz, out int maxMHz);
    ADLXResults GetGPUFanSpeedRange(out int minRpm, out int maxRpm);
}

public interface ADLXGPUMetrics : IDisposable
{
    ADLXResults GPUClockSpeed(out int mhz);
    ADLXResults GPUVoltage(out int millivolts);
    ADLXResults GPUTemperature(out double celsius);
    ADLXResults GPUUsage(out double percent);
    ADLXResults GPUPower(out double watts);
    ADLXResults GPUVRAMClockSpeed(out int mhz);
    ADLXResults GPUFanSpeed(out int rpm);
}
