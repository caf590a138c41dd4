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

    [Fact]
    public void EachBatteryDetectionCountIsReadFromItsOwnBits()
    {
        // Bits 0-1: both batteries supported; byte 1: primary count 5; bytes 2-3: secondary count 7.
        var ec = new Platform { Mmio = (_, _) => [0x03, 0x05, 0x07, 0x00] };
        var reading = Assert.Single(new BiosIqRetriever(DtpLog.Create("Test"), ec).GetEcMmioBiosIq(typeof(BiosIqMmioEcNonTorritixBattStatus)));

        var status = Assert.IsType<BiosIqMmioEcNonTorritixBattStatus>(reading.Data);
        Assert.Equal(5, status.PrimaryBatteryDetectionCount);
        Assert.Equal(7, status.SecondaryBatteryDetectionCount);
    }
}
