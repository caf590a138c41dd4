using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Link;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManagement;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace RalveZaPower.Tests
{
    public sealed class PowerRouterId : CommandRouterId<PowerRouterId>
    {
        private PowerRouterId(Guid id) : base(id)
        {
        }

        public static PowerRouterId New() => new PowerRouterId(Guid.NewGuid());
    }

    [Collection("Agent")]
    public class PowerManagementTests
    {
        private static readonly List<(ushort Class, ushort Select, MarshalBiosData Data)> BiosCalls = new();

        private static byte[] RawSmbios()
        {
            var raw = new List<byte>();
            // Calling interface (type 218, handle 0xDA00): classes 8 and 17 supported.
            raw.AddRange(new byte[] { 0xDA, 11, 0x00, 0xDA, 0, 0, 0 });
            raw.AddRange(BitConverter.GetBytes((1u << 8) | (1u << 17)));
            raw.AddRange(new byte[] { 0, 0 });
            // Portable battery (type 22, handle 0x1600): battery 1, SBDS serial 0x001A.
            raw.AddRange(new byte[] { 22, 26, 0x00, 0x16, 1, 2, 0, 0, 3, 0x06 });
            raw.AddRange(BitConverter.GetBytes((ushort)4000));
            raw.AddRange(BitConverter.GetBytes((ushort)11400));
            raw.AddRange(new byte[] { 0, 1, 0x1A, 0x00, 0, 0, 0, 10, 1, 0, 0, 0 });
            raw.AddRange(System.Text.Encoding.ASCII.GetBytes("Sys. Battery\0Maker\0Pack A\0\0"));
            // End of table.
            raw.AddRange(new byte[] { 127, 4, 0xFF, 0xFF, 0, 0 });
            return raw.ToArray();
        }

        private static BiosIntfStatus FakeDaci(ushort cbClass, ushort cbSelect, ref MarshalBiosData biosData, string pwd, PwdType pwdType)
        {
            BiosCalls.Add((cbClass, cbSelect, biosData));
            biosData.tokenData.cbRes1 = 0;
            return BiosIntfStatus.Success;
        }

        private static DSIS NewDsis()
        {
            foreach (var (field, method) in new[] { ("_GetRawSmbiosData", nameof(RawSmbios)), ("_BiosIntfExecuteDACI", nameof(FakeDaci)) })
            {
                FieldInfo f = typeof(DSIS).GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
                f.SetValue(null, Delegate.CreateDelegate(f.FieldType, typeof(PowerManagementTests).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)));
            }

            BiosCalls.Clear();
            return new DSIS();
        }

        [Fact]
        public void SmbiosBatteryTableIsParsedIntoBatteryInformation()
        {
            BatteryInformation battery = Assert.Single(NewDsis().GetAllBatteryInformation());

            Assert.Equal(1, battery.BatteryNumber);
            Assert.Equal("001A", battery.SerialNumber);
            Assert.Equal("Sys. Battery", battery.Location);
            Assert.Equal("Pack A", battery.DeviceName);
            Assert.Equal("Lithium_Ion", battery.DeviceChemistry);
            Assert.Equal(4000, battery.DesignCapacity);
            Assert.True(battery.IsActive);
        }

        [Fact]
        public void ChargeModeGoesToTheBiosAsAdvancedBatteryConfigurationAndOnlyForSettableModes()
        {
            DSIS dsis = NewDsis();

            Assert.Equal(ErrorEnum.Err_Success, dsis.SetBatteryChargingMode(BatteryChargeModeEnum.ExpressCharge, 1));
            var call = Assert.Single(BiosCalls);
            Assert.Equal((ushort)0x08, call.Class);
            Assert.Equal((ushort)0x13, call.Select);
            Assert.Equal(1, call.Data.advanceBatteryConfig.m_nBatteryNumber);
            Assert.Equal((byte)BatteryChargeModeEnum.ExpressCharge, call.Data.advanceBatteryConfig.m_nChargingMode);

            Assert.Equal(ErrorEnum.Err_InvalidMode, dsis.SetBatteryChargingMode(BatteryChargeModeEnum.Custom, 1));
            Assert.Equal(ErrorEnum.Err_InvalidInput, dsis.SetBatteryChargingMode(BatteryChargeModeEnum.Standard, 17));
            Assert.Single(BiosCalls);
        }

        [Fact]
        public void PeakShiftScheduleIsPackedIntoTheBiosBuffer()
        {
            DSIS dsis = NewDsis();
            var peakShift = new PeakShift { Enabled = true, BatteryThreshold = 50, Version = "1.0" };
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                peakShift.DailySettings[day] = new PeakShiftDailySettings(day);
            }

            peakShift.DailySettings[DayOfWeek.Monday].StartTime = new TimeSetting(8, MinutesEnum.Thirty);
            peakShift.DailySettings[DayOfWeek.Monday].EndTime = new TimeSetting(17, MinutesEnum.Zero);

            Assert.Equal(ErrorEnum.Err_Success, dsis.SetPeakShiftInformation(peakShift));
            PeakShiftConfig sent = Assert.Single(BiosCalls).Data.peakShiftConfig;
            Assert.Equal(1, sent.m_bIsPSEnabled);
            Assert.Equal(50, sent.m_nPSThreshold);
            Assert.Equal(BitConverter.ToUInt32(new byte[] { (8 << 2) | 2, 17 << 2, 0, 0 }, 0), sent.MonPeakShiftHours);
            Assert.Equal(0u, sent.SunPeakShiftHours);
        }

        private static BiosIntfStatus FailingDaci(ushort cbClass, ushort cbSelect, ref MarshalBiosData biosData, string pwd, PwdType pwdType)
            => BiosIntfStatus.Failure_SmiTransportFailure;

        [Fact]
        public void BatteryPropertyAndPeakShiftReadsThatFailInTheTransportReportAnError()
        {
            DSIS dsis = NewDsis();
            FieldInfo daci = typeof(DSIS).GetField("_BiosIntfExecuteDACI", BindingFlags.NonPublic | BindingFlags.Static);
            daci.SetValue(null, Delegate.CreateDelegate(daci.FieldType, typeof(PowerManagementTests).GetMethod(nameof(FailingDaci), BindingFlags.NonPublic | BindingFlags.Static)));

            Assert.Equal(ErrorEnum.Err_Unknown, dsis.GetBatteryProperty(1).Error);
            Assert.Equal(ErrorEnum.Err_Unknown, dsis.GetPeakShiftInformation().Error);
        }

        [Fact]
        public void AgentLoadsThePluginAndAnUnmappedBatteryIndexIsAnInternalErrorThroughTheRouter()
        {
            var agent = new Torritix.Client.Framework.Agent.Agent(new UnifiedAgentConfigWindows(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "RalveZaPowerTests",
                AgentDataDirectory = Directory.CreateTempSubdirectory().FullName,
                PluginWildcards = new[] { "Torritix.Enterprise.Client.Framework.Plugin.PowerManagement.dll" },
            });
            using var started = new ManualResetEventSlim();
            agent.PluginManager.PluginsStarted += (_, _) => started.Set();
            agent.StartThread();
            var id = PowerRouterId.New();
            try
            {
                Assert.True(started.Wait(10000));
                using var server = new CommandRouterServer(id, ServiceCommandRouter.For(agent));
                server.Start();

                IPowerManagement power = new CommandRouterClient(id).Create<IPowerManagement>(new ClientInfo("Tests", new Version(1, 0)));

                Assert.Equal(ErrorEnum.InternalError, power.GetBatteryHealthInformation(0).Error);
            }
            finally
            {
                agent.StopThread();
                agent.Dispose();
            }
        }
    }
}
