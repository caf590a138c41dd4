using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.UUE.CoreCommon.Common.Configuration;
using Torritix.UUE.CoreCommon.Configurations;
using Torritix.UUE.CoreCommon.Notification;
using Torritix.UUE.CoreCommon.Power.Models;
using Torritix.UUE.CoreCommon.Toasts;
using ToastConverter = Torritix.UUE.CoreCommon.Toasts.ToastConverter;
using SystemPowerConfigurationPlugin = RalveZa.Plugin.SystemPowerConfiguration.SystemPowerConfiguration;
using Xunit;

namespace UueCore.Tests
{
    internal sealed class NullLog : ILog
    {
        public void Trace(string message) { }
        public void Trace(Exception exception, string message = null) { }
        public void Debug(string message) { }
        public void Debug(Exception exception, string message = null) { }
        public void Info(string message) { }
        public void Info(Exception exception, string message = null) { }
        public void Warning(string message) { }
        public void Warning(Exception exception, string message = null) { }
        public void Error(string message) { }
        public void Error(Exception exception, string message = null) { }
        public void Error(string message, Exception exception) { }
    }

    internal sealed class TempApplicationData(string folder) : IApplicationData
    {
        public string EnvironmentFolder => folder;
        public string LocalFolder => folder;
        public string ConfigFolder => Path.Combine(folder, "Config");
        public string InstallFolder => folder;
        public string ApplicationName => "UueCoreTests";
        public string GetConfigPathName(string configName) => Path.Combine(ConfigFolder, configName);
        public string GetLocalPathName(string name) => Path.Combine(LocalFolder, name);
    }

    public class CoreCommonTests
    {
        private static string ToastXml() => ToastSerializer.Serialize(new ActionCenterNotificationModel
        {
            Contract = "IProximitySensor",
            FriendlyName = "PresenceDetectionSnooze",
            Id = Guid.NewGuid(),
            ActionType = ToastActionType.SnoozeAndDismiss,
            Buttons = new List<ToastButtonModel> { new() { Id = "Snooze", Text = "Toast_Snooze", Type = ToastButtonType.Snooze } },
            VisualChildren = new List<object> { new ToastAdaptiveText { Text = "Toast_Title" } },
            NotificationData = new Dictionary<string, string> { ["status"] = "Toast_Status", ["empty"] = null },
            WordingTokenDictionary = new Dictionary<string, string> { ["{Minutes}"] = "15" },
        });

        [Fact]
        public void ActionCenterToastFromTheAgentBecomesTheClientModel()
        {
            string xml = ToastXml();

            var model = new NotificationConverter(new NullLog()).Convert(xml);

            Assert.Equal("IProximitySensor", model.Contract);
            Assert.Equal(ToastActionType.SnoozeAndDismiss, model.ActionType);
            Assert.Equal(("Snooze", "Toast_Snooze", ToastButtonType.Snooze), (model.Buttons[0].Id, model.Buttons[0].Text, model.Buttons[0].Type));
            Assert.Equal(new[] { "Toast_Title" }, model.VisualChildrenTexts);
        }

        [Fact]
        public void ToastBindValuesAreTranslatedWithTheirWordingTokens()
        {
            var values = new ToastConverter(new NullLog()).GetBindValues(ToastXml(), id => id == "Toast_Status" ? "Snoozed for {Minutes} minutes" : null);

            Assert.Equal("Snoozed for 15 minutes", values["status"]);
            Assert.Equal(string.Empty, values["empty"]);
        }

        [Fact]
        public void BatteryInfoAsTheSystemPowerConfigurationPluginFillsItReadsAsTheModel()
        {
            var info = new BatteryInfo
            {
                Location = BatteryLocationEnum.Internal,
                Manufacturer = "Maker",
                IsTorritix = true,
                CurrentChargeMode = BatteryChargeMode.Express,
                AvailableChargeModes = { BatteryChargeMode.Standard, BatteryChargeMode.Express, BatteryChargeMode.PrimAC, BatteryChargeMode.Auto },
                Health = BatteryHealthState.Good,
                ChargingStatus = BatteryChargeStatusEnum.Charging,
            };
            MethodInfo determineType = typeof(SystemPowerConfigurationPlugin).GetMethod("DetermineBatteryType", BindingFlags.NonPublic | BindingFlags.Static);
            info.Type = (BatteryType)determineType.Invoke(null, new object[] { info });

            var model = new BatteryInfoModel(info, new NullLog());

            Assert.Equal(BatteryTypeModel.StandardTypeBattery, model.Type);
            Assert.Equal(BatteryLocationModel.Primary, model.Location);
            Assert.Equal(BatteryHealthStateModel.Good, model.Health);
            Assert.Equal(BatteryChargeStatusModel.Charging, model.ChargingStatus);
            Assert.Equal(BatteryChargeModeModel.ExpressCharge, model.CurrentChargeMode);
            Assert.Equal(new[] { BatteryChargeModeModel.Standard, BatteryChargeModeModel.ExpressCharge, BatteryChargeModeModel.PrimarilyAC, BatteryChargeModeModel.Adaptive }, model.AvailableChargeModes);
            model.CurrentChargeMode = BatteryChargeModeModel.PrimarilyAC;
            Assert.Equal(BatteryChargeMode.PrimAC, info.CurrentChargeMode);
        }

        [Fact]
        public void FeatureConfigurationPersistsAndReloads()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            ApplicationData.Initialize(new TempApplicationData(folder));
            var file = new ConfigurationFile<CommonConfiguration>(new NullLog());
            var snoozedUntil = new DateTime(2026, 12, 13, 20, 15, 0);

            file.Configure(CommonConfiguration.FileName);
            new CommonConfiguration().ODSnoozedUntilTimeStamp = snoozedUntil;
            string path = Path.Combine(folder, "Config", CommonConfiguration.FileName);
            for (int i = 0; i < 50 && !File.Exists(path); i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            Assert.True(File.Exists(path));
            file.Configure(CommonConfiguration.FileName);
            Assert.Equal(snoozedUntil, new CommonConfiguration().ODSnoozedUntilTimeStamp);
        }
    }
}
