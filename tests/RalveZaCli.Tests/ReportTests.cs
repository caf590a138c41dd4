using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalveZa.Cli.RalveZaReport;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Xunit;

namespace RalveZaCli.Tests
{
    public class ReportTests
    {
        [Fact]
        public void SettingsReportListsTheSettingsShownWithHelpTextInHelpMode()
        {
            var generator = new RalveZaSettingsReportGenerator(true);
            generator.AddResultItems(new[]
            {
                new SettingsItem("INetwork.Band", new DisplayableValue<object>("5GHz"), new SettingsBaseItemMetadata("Band", new[] { "2.4GHz", "5GHz" }, readOnly: true)),
                new SettingsItem("INetwork.Secret", new DisplayableValue<object>("x"), new SettingsBaseItemMetadata("Secret", invariant: true)),
            });

            JObject report = JObject.FromObject(generator.GetReport());

            Assert.Equal("settings", (string)report["schema-format"]);
            var setting = Assert.Single((JArray)report["settings"]);
            Assert.Equal("Network.Band", (string)setting["name"]);
            Assert.Equal("5GHz", (string)setting["value"]);
            Assert.True((bool)setting["readonly"]);
            Assert.Equal(new[] { "2.4GHz", "5GHz" }, setting["supported-values"].ToObject<string[]>());
        }

        [Fact]
        public void GainsReportAddsPowerSwitchesOnlyWhenTheChargeModeChanged()
        {
            var generator = new RalveZaGainsReportGenerator(new DateTime(2026, 1, 1), new DateTime(2026, 1, 31));
            generator.AddResultItems(new GainsResultItem[]
            {
                new PowerSwitchedResultItem { FromMode = "Standard", ToMode = "Express" },
                new PowerResultItem { ChargeModeChange = 2, CurrentMode = "Express" },
                new AudioResultItem { SumOfNoiseFilteringTime = TimeSpan.FromMinutes(90.9) },
            });
            generator.AddResultItems(new GainsResultItem[] { new PowerResultItem { ChargeModeChange = 0, CurrentMode = "Standard" } });

            var gains = (JArray)JObject.FromObject(generator.GetReport())["gains"];

            Assert.Equal(new[] { "Power.ChargeModeChange", "Power.CurrentMode", "Power.PowerSwitched.FromMode", "Power.PowerSwitched.ToMode", "Audio.SumOfNoiseFilteringTime", "Power.ChargeModeChange", "Power.CurrentMode" },
                gains.Select(gain => (string)gain["name"]));
            Assert.Equal("90", (string)gains[4]["value"]);
            Assert.Equal("minute", (string)gains[4]["units"]);
        }
    }
}
