using System;
using System.IO;
using System.Linq;
using RalveZa.Plugin.Monitor;
using RalveZa.Plugin.Monitor.Repository;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry.JsonEvents;
using Xunit;

namespace RalveZaPlugins.Tests
{
    public class MonitorRepositoryTests
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void SettingDataIsPushedUnderItsParentFoundAnywhereInTheTreeAndKeptInTheFile()
        {
            string file = Path.Combine(_Folder, "TelemetrySettingData.json");
            var repository = new SettingDataJsonRepository(file);
            Assert.True(repository.PushSettingData(new SettingData { Name = "display" }));
            Assert.True(repository.PushSettingData(new SettingData { Name = "colorModes" }, "display"));
            Assert.True(repository.PushSettingData(new SettingData { Name = "basicColorModes", Value = "Vivid" }, "colorModes"));
            Assert.False(repository.PushSettingData(new SettingData { Name = "orphan" }, "missing"));

            var reloaded = new SettingDataJsonRepository(file);
            Assert.Equal("Vivid", reloaded.GetSettingData("basicColorModes").Value);
            Assert.True(reloaded.RemoveSettingData("colorModes"));
            Assert.Null(reloaded.GetSettingData("basicColorModes"));
        }

        [Fact]
        public void ARepeatedErrorIsCountedOnceAndFlushedWithItsPlugin()
        {
            var repository = new ErrorDataJsonRepository(Path.Combine(_Folder, "TelemetryErrorData.json"));
            var time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            ErrorData Error() => new ErrorData { Type = "Plugin", Code = "E1", Count = 1, FirstTime = time, LastTime = time };
            Assert.True(repository.PushErrorData("Battery", Error()));
            Assert.True(repository.PushErrorData("Battery", Error()));
            Assert.True(repository.PushErrorData("Toast", Error()));

            Assert.Equal(2, repository.GetErrorDataAndFlushAll("Battery").Single().Count);
            Assert.Equal(new[] { "Toast" }, repository.GetErrorDataKeys());
        }

        [Fact]
        public void TheMostRecentErrorsOfOnePluginAreTheNewest()
        {
            var repository = new ErrorDataJsonRepository(Path.Combine(_Folder, "TelemetryErrorData.json"));
            var time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.True(repository.PushErrorData("Battery", new ErrorData { Type = "Plugin", Code = "E1", Count = 1, FirstTime = time, LastTime = time }));
            Assert.True(repository.PushErrorData("Battery", new ErrorData { Type = "Plugin", Code = "E2", Count = 1, FirstTime = time, LastTime = time.AddHours(1) }));

            Assert.Equal("E2", repository.GetErrorData("Battery", 1).Single().Code);
        }

        [Fact]
        public void PowerSettingsReportTheThermalModeUnderItsDisplayName()
        {
            var repository = new SettingsRepository(Path.Combine(_Folder, "TelemetrySettings.json"));
            repository.UpdateSetting("ISystemPowerConfiguration.ThermalMode", "Comfort", SettingSource.UIApp);

            SettingData power = repository.GetSettings().ModuleSettings.Single();
            Assert.Equal("Power", power.Name);
            Assert.Equal("Quiet", power.SubSettings.Single(s => s.Name == "ThermalMode").Value);
        }
    }
}
