/*
 * A power settings record, named "Power", for telemetry. It relies on the base SettingData update
 * logic and then changes only the ThermalMode sub-setting, swapping the enum name for a telemetry
 * label. Both update paths use the same parse-and-map step. Every other sub-setting is returned
 * exactly as the base produced it.
 */
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;
using System.Collections.Generic;

namespace RalveZa.Plugin.Monitor.TelemetryEvent
{
    /// <summary>
    /// Power setting update for telemetry
    /// </summary>
    public class PowerSettings : SettingData
    {
        /// <summary>
        /// Maps thermal modes to telemetry labels, and the labels can differ from the enum names
        /// (Balanced becomes "Optimized", Comfort becomes "Quiet"). Both overrides index this map
        /// directly, so any new ThermalModeEnum value needs an entry here.
        /// </summary>
        private readonly Dictionary<ThermalModeEnum, string> _ThermalModeMapping = new Dictionary<ThermalModeEnum, string>
        {
            { ThermalModeEnum.Balanced, "Optimized" },
            { ThermalModeEnum.Cool, "Cool" },
            { ThermalModeEnum.Comfort, "Quiet" },
            { ThermalModeEnum.PerfOptimized, "UltraPerformance" },
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public PowerSettings()
        {
            // Settings.GetOrCreateModuleSetting finds existing module settings by this name,
            // ignoring case.
            Name = "Power";
        }
        
        /// <summary>
        /// Set sub setting data for telemetry with power setting specifics
        /// </summary>
        /// <param name="subSettingName">Name of sub setting</param>
        /// <param name="value">Value of sub setting</param>
        /// <param name="source">Source of sub setting change</param>
        /// <returns>Value to send to telemetry</returns>
        public override SettingData UpdateSubSetting(string subSettingName, object value, SettingSource source = SettingSource.User)
        {
            // The base update runs first, and the label replacement then overwrites the value it
            // stored.
            var subSetting = base.UpdateSubSetting(subSettingName, value, source);
            // The sub-setting name is matched case-sensitively. Enum.TryParse here takes the enum
            // name as text, so "Comfort" parses to ThermalModeEnum.Comfort.
            if (subSetting.Name.Equals("ThermalMode") &&
                Enum.TryParse(value.ToString(), out ThermalModeEnum thermalModeValue))
            {
                // For example, value "PerfOptimized" is stored as "UltraPerformance".
                subSetting.Value = _ThermalModeMapping[thermalModeValue];
            }
            
            // If the value does not parse as a ThermalModeEnum, the base value is kept.
            return subSetting;
        }

        /// <inheritdoc />
        public override SettingData CreateOrUpdateSubSetting(SettingsItem settingItem, SettingSource source = SettingSource.User)
        {
            // The base can return null, which the null-conditional check below allows for.
            var subSetting = base.CreateOrUpdateSubSetting(settingItem, source);
            // Comparing with true treats a null sub-setting the same as a non-matching name.
            if (subSetting?.Name.Equals("ThermalMode") == true)
            {
                // Parses the Invariant part of the DisplayableValue, not its displayed text, so
                // the enum match works whatever the display language.
                if (Enum.TryParse(((DisplayableValue<object>)settingItem.Value).Invariant.ToString(), out ThermalModeEnum thermalModeValue))
                {
                    // For example, Invariant "Cool" is stored as "Cool", and "Balanced" is stored
                    // as "Optimized".
                    subSetting.Value = _ThermalModeMapping[thermalModeValue];
                }
            }

            // Returns null unchanged when the base created nothing.
            return subSetting;
        }
    }
}
