using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Xunit;

namespace TechHubCollectors.Tests;

[Collection(nameof(Host))]
public class CpuCollectorTests
{
    [Fact]
    public void CollectorStartsBesideThePlatformServicesAndRegistersItsDatatypes()
    {
        using var host = new Host("Torritix.TechHub.Plugins.Cpu.dll", "Torritix.TechHub.Plugins.CommonPlatformServices.dll");
        var collector = host.Find<CpuCollector>();
        Assert.Equal(
            [nameof(CpuDynamicData), nameof(CpuDynamicPowerData), nameof(CpuStaticInfo), nameof(CpuStaticPowerData), nameof(OSSystemPerf)],
            collector.GetDatatypeMetadata().Select(m => m.Name).Order());
        // The PDH processor counters are Windows': no processor is found, so no item.
        Assert.Empty(Collector.Collect<CpuDynamicData>(collector));
    }

    [Fact]
    public void EnergyRateIsTheIncreasePerSecondAndNoneWhenTheCounterFalls()
    {
        var energy = new CpuCollector.RateCalculator { Value = 10 };
        Assert.Null(energy.Rate);
        Thread.Sleep(100);
        energy.Value = 20;
        Assert.InRange(energy.Rate!.Value, 10f, 100f);
        energy.Value = 5;
        Assert.Null(energy.Rate);
    }
}
