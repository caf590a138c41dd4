using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;

namespace TechHubCollectors.Tests;

public class BiosIqTests
{
    [Fact]
    public void EcMmioBitsBecomeTheScenarioFields()
    {
        // Bit 0: BPCC supported; bit 17: IPCC triggered; bytes 4-5: 258 triggers.
        (byte, byte) asked = default;
        var ec = new Platform { Mmio = (group, index) => { asked = (group, index); return [0x01, 0, 0x02, 0, 0x02, 0x01]; } };
        var reading = Assert.Single(new BiosIqRetriever(DtpLog.Create("Test"), ec).GetEcMmioBiosIq(typeof(BiosIqMmioEcProchotStatus)));

        var status = Assert.IsType<BiosIqMmioEcProchotStatus>(reading.Data);
        Assert.Equal(((byte)0, (byte)0), asked);
        Assert.Equal(nameof(BiosIqMmioEcProchotStatus), reading.InstanceId);
        Assert.True(status.BpccSupported);
        Assert.False(status.BpccTriggered);
        Assert.False(status.IpccSupported);
        Assert.True(status.IpccTriggered);
        Assert.Equal(258, status.TotalTriggerCount);
    }
}
