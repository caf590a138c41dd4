using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RalveZa.Plugin.DynamicCharge;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaPower.Tests
{
    [Collection("Agent")]
    public class DynamicChargeTests
    {
        [Fact]
        public void EnablingIsRefusedWithMoreThanOneBattery()
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPowerTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "RalveZaPower.Tests.dll", "Torritix.RalveZa.Plugin.DynamicCharge.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            try
            {
                Assert.True(started.Wait(10000));
                var plugin = DynamicCharge.Instance;
                MethodInfo valueChanging = plugin.GetType().GetMethod("PluginSettings_ValueChanging", BindingFlags.NonPublic | BindingFlags.Instance);

                using (RequestContext.CreateExternal(new ClientInfo("Tests", new Version(1, 0))))
                {
                    var refused = Assert.Throws<TargetInvocationException>(() => valueChanging.Invoke(plugin, new object[] { null, new ValueChangingEventArgs(new SettingsName("IDynamicCharge.State"), false, true) }));
                    Assert.Contains("multiple batteries", refused.InnerException.Message);
                }
            }
            finally
            {
                agent.StopThread();
                agent.Dispose();
            }
        }

        [Fact]
        public void BmuTableDiffsBecomeOneRowOfTheHeadersColumns()
        {
            // Eight tables of 48 ones each, as the Battery plugin's BMUDataTableDiffs gives them.
            var tables = Enumerable.Repeat(string.Join(",", Enumerable.Repeat("1", 48)), 8).ToList();
            var path = Path.GetTempFileName();
            using (var file = new StreamWriter(path))
            {
                Assert.True(new ChargingModeProcessing().WriteChargingInformation(tables, file, "2"));
            }

            var row = File.ReadAllText(path).Trim().Split(',');
            Assert.Equal(17, row.Length);
            // dc_time sums table 0; true_dc_time leaves out its last 16 entries for BMU v2; batt_time its first 20.
            Assert.Equal(new[] { "48", "32", "48", "20" }, row.Take(4));
            // time_in_rest sums table 1 slots 32 to 39 for BMU v2.
            Assert.Equal("8", row[8]);

            using (var file = new StreamWriter(path))
            {
                Assert.False(new ChargingModeProcessing().WriteChargingInformation(new List<string> { "1,2" }, file, "2"));
            }
        }

        [Fact]
        public void TheAvgDodChangeIsWrittenWithADotUnderACommaCulture()
        {
            var tables = Enumerable.Range(0, 7).Select(_ => new List<ulong> { 0, 1, 2 }).ToList();
            var stream = new MemoryStream();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var file = new StreamWriter(stream))
                {
                    // The slot 3 / slot 2 ratio goes from 1/8 to 2/8: a change of 12.5.
                    new MLInputParameter().ProcessTable5Diff(file, tables, "0,0,8,1", "0,0,8,2");
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal("1,2,12.5", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
