using System.Reflection;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;

namespace TechHubCollectors.Tests;

public class BatteryAnalyticsTests
{
    // A battery whose firmware hands out the given raw analytics; nothing else of it is read.
    public class Battery : DispatchProxy
    {
        public byte[] Raw = [];
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_BatteryLocation" => BatteryLocation.Primary,
            "GetBatteryRawAnalytics" => Raw,
            _ => throw new NotSupportedException()
        };
    }

    [Fact]
    public void AnalyticsAreThe29BytePayloadsOfThe32ByteBlocks()
    {
        // Header: 60 payload bytes; the blocks from offset 3 carry 29, 29 and 2 of them.
        var raw = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();
        raw[1] = 60;
        raw[2] = 0;
        var battery = DispatchProxy.Create<IBattery, Battery>();
        ((Battery)(object)battery).Raw = raw;

        var data = Assert.Single(new BatteryDataRetriever(DtpLog.Create("Test"), new Platform { Batteries = [battery] }).GetBatteryAnalytics());

        Assert.Equal("Battery_Primary", data.ItemId.Value);
        Assert.Equal(raw[3..32].Concat(raw[35..64]).Concat(raw[67..69]), data.Info.Analytics.ToByteArray());
        Assert.Equal(raw, data.Info.RawAnalytics.ToByteArray());
    }
}
