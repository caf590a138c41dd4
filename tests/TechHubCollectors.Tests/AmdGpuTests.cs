using System.Reflection;
using AmdCommonLibrary;
using AMDDeviceLibraryExtra;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;

namespace TechHubCollectors.Tests;

public class AmdGpuTests
{
    // An IDtpLog that keeps "Level message" of each call.
    public class Log : DispatchProxy
    {
        public readonly List<string> Lines = [];

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Lines.Add($"{method.Name} {args[0]}");
            return this;
        }
    }

    private sealed class Gpu : ADLXGPU
    {
        public ADLXResults Name(out string name) { name = "Radeon RX 7600"; return ADLXResults.ADLX_OK; }
        public ADLXResults VendorId(out string vendorId) { vendorId = "1002"; return ADLXResults.ADLX_OK; }
        public ADLXResults DeviceId(out string deviceId) { deviceId = "7480"; return ADLXResults.ADLX_OK; }
        public ADLXResults SubSystemVendorId(out string subSystemVendorId) { subSystemVendorId = "1028"; return ADLXResults.ADLX_OK; }
        public ADLXResults SubSystemId(out string subSystemId) { subSystemId = "0F2A"; return ADLXResults.ADLX_OK; }
        public ADLXResults PhysicalLocation(out int bus, out int device, out int function) { (bus, device, function) = (3, 0, 0); return ADLXResults.ADLX_OK; }
        public ADLXResults Type(out ADLXGPUType type) { type = ADLXGPUType.GPUTYPE_DISCRETE; return ADLXResults.ADLX_OK; }
        public void Dispose() { }
    }

    [Fact]
    public void WithoutAdlxAndAdlNoGpuIsListedAndTheFailureIsLogged()
    {
        var log = DispatchProxy.Create<IDtpLog, Log>();
        LibManager.Initialize(log);

        Assert.Empty(LibManager.GpuInfo);
        Assert.Contains(((Log)(object)log).Lines, l => l.StartsWith("Error InitGpuTuners: An exception occurred"));
    }

    [Fact]
    public void AdlxGpuIdsBecomeTheGpuInfo()
    {
        // No monitoring services: identity only, live values unknown.
        var info = new AmdGpuInfoX(null, new Gpu(), DispatchProxy.Create<IDtpLog, Log>());

        Assert.Equal(("Radeon RX 7600", "AMD", "1002 7480 - 1028 0F2A", 3), (info.Name, info.Manufacturer, info.DeviceId, info.BusNumber));
        Assert.Null(info.Temperature);
    }

    [Fact]
    public void AdlWrapperWithoutTheLibraryIsNotInitializedAndReadsNothing()
    {
        var log = DispatchProxy.Create<IDtpLog, Log>();
        using var adl = new AdlWrapper(log);

        Assert.False(adl.IsInitialized);
        Assert.Contains("Error failed to initialize AMD's ADL library", ((Log)(object)log).Lines);
        Assert.Null(adl.GetDriverVersion());
        Assert.Equal(0, adl.GetNumberOfAdapters());
        Assert.False(adl.IsApu());
    }
}
