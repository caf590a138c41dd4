using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Xunit;
using SystemPowerConfigurationPlugin = RalveZa.Plugin.SystemPowerConfiguration.SystemPowerConfiguration;

namespace RalveZaPower.Tests
{
    public class SystemPowerConfigurationTests
    {
        private static void ChangeChargingMode(BatteryChargeMode from, object to)
        {
            var plugin = (SystemPowerConfigurationPlugin)RuntimeHelpers.GetUninitializedObject(typeof(SystemPowerConfigurationPlugin));
            MethodInfo valueChanging = typeof(SystemPowerConfigurationPlugin).GetMethod("PluginSettings_ValueChanging", BindingFlags.NonPublic | BindingFlags.Instance);
            using (RequestContext.CreateExternal(new ClientInfo("Tests", new Version(1, 0))))
            {
                try
                {
                    valueChanging.Invoke(plugin, new object[] { null, new ValueChangingEventArgs(new SettingsName("ISystemPowerConfiguration.ChargingMode"), from, to) });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
        }

        [Fact]
        public void ChargingModeChangeIsJudgedOnTheNewValue()
        {
            Assert.Contains("warranty", Assert.Throws<Exception>(() => ChangeChargingMode(BatteryChargeMode.Standard, BatteryChargeMode.WarrantyLocked)).Message);
            Assert.Contains("Advanced Charge Policy", Assert.Throws<Exception>(() => ChangeChargingMode(BatteryChargeMode.Standard, BatteryChargeMode.Adaptive)).Message);
            // The UUE console (084) writes the mode's name.
            ChangeChargingMode(BatteryChargeMode.WarrantyLocked, "Express");
        }
    }
}
