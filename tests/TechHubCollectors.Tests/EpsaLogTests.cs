using System.Text;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;

namespace TechHubCollectors.Tests;

public class EpsaLogTests
{
    // A SEEPROM of two 32-byte pages holding one record: passed, version 5, error 0x20000123, validation code and description.
    private sealed class Seeprom(byte[] block) : ISEeprom
    {
        public ushort GetSEepromReservedBlockSize() => (ushort)block.Length;
        public ushort GetSEepromPageSize() => 32;
        public byte[] ReadSEepromPage(ushort page) => block[(page * 32)..((page + 1) * 32)];
    }

    [Fact]
    public void RecordsOfTheSeepromPagesBecomeEpsaLogs()
    {
        var strings = Encoding.ASCII.GetBytes("~ABC\0#x\0Disk ok\0");
        var block = new byte[64];
        BitConverter.GetBytes((ushort)(0x8000 | (4 + 15 + strings.Length))).CopyTo(block, 0);
        block[4] = (byte)(15 + strings.Length);
        block[5] = 1;
        BitConverter.GetBytes(0x0C443042u).CopyTo(block, 6);
        BitConverter.GetBytes((ushort)5).CopyTo(block, 10);
        BitConverter.GetBytes(0x20000123u).CopyTo(block, 12);
        strings.CopyTo(block, 19);

        var log = Assert.Single(new EpsaLogInfoRetriever(DtpLog.Create("Test"), new Platform { SEepromInstance = new Seeprom(block) }).GetAllEpsaLogInfo());
        Assert.Equal("ePSALog_0", log.InstanceId);
        Assert.True(log.Info.TestPass);
        Assert.Equal(5u, log.Info.DiagnosticVersion);
        Assert.Equal(0x20000123u, log.Info.ErrorCode);
        Assert.Equal("ABC", log.Info.ValidationCode);
        Assert.Equal("Disk ok", log.Info.Description);
        Assert.Equal(new DateTime(2003, 1, 2, 3, 1, 2, DateTimeKind.Local).ToUniversalTime(), log.Info.Timestamp.ToDateTime());
    }

    [Fact]
    public async Task AZeroFilledTailWithinTheDeclaredLogSizeEndsTheWalk()
    {
        var strings = Encoding.ASCII.GetBytes("~ABC\0#x\0Disk ok\0");
        var block = new byte[64];
        // The declared size also covers eight zero bytes after the record.
        BitConverter.GetBytes((ushort)(0x8000 | (4 + 15 + strings.Length + 8))).CopyTo(block, 0);
        block[4] = (byte)(15 + strings.Length);
        block[5] = 1;
        BitConverter.GetBytes(0x0C443042u).CopyTo(block, 6);
        BitConverter.GetBytes((ushort)5).CopyTo(block, 10);
        BitConverter.GetBytes(0x20000123u).CopyTo(block, 12);
        strings.CopyTo(block, 19);

        var retriever = new EpsaLogInfoRetriever(DtpLog.Create("Test"), new Platform { SEepromInstance = new Seeprom(block) });
        var infos = await Task.Run(retriever.GetAllEpsaLogInfo).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Disk ok", Assert.Single(infos).Info.Description);
    }
}

[Collection(nameof(Host))]
public class CommonPlatformServicesTests
{
    [Fact]
    public void TheEpsaCollectorStartsBesideCommonPlatformServicesWhichFindsNoFirmwareDevicesHere()
    {
        using var host = new Host("Torritix.TechHub.Plugins.CommonPlatformServices.dll", "Torritix.TechHub.Plugins.EpsaLog.dll");
        Assert.NotNull(host.Find<EpsaLogCollectorPlugin>());
        var cps = host.Find<ICommonPlatformServices>();
        Assert.Empty(cps.EnumerateBatteries());
        Assert.Null(cps.SEepromInstance);
    }
}
