/*
 * Defines two named proxy settings, "ThermalMode" and "ChargingMode", each pairing a setter
 * delegate that returns a SettingsChangeResult with an optional getter and display metadata. Both
 * reach hardware through _powerManagement, which is resolved from the plugin instance's command
 * router on every access. Each setter first checks whether another state blocks the change: fan
 * failure, or Dynamic Charge or Advanced Charge owning the battery. It then parses the incoming
 * value by its string form, ignoring case, and calls the power management service. Exceptions and
 * non-success codes all become SettingDisabled failures, some with a displayable message.
 * ChargingMode has no getter and confirms a change by reading the battery back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace RalveZa.Plugin.SystemPowerConfiguration 
{
    [ExcludeFromCodeCoverage]
    internal sealed class ProxySettings
    {
        public ProxySettings()
        {
        }

        /// <summary>
        /// Static logger shared by every delegate in the item array below.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProxySettings));

        /// <summary>
        /// Built once as a static array; each item takes a name, a setter, a getter (or null) and
        /// metadata, in that order.
        /// </summary>
        public static ProxySettingsItem[] ProxySettingsItems { get; } = new List<ProxySettingsItem> 
        {
            new ProxySettingsItem("ThermalMode",
                (value => 
                {
                    try
                    {
                        // Any fan failure mode other than Inactive blocks thermal changes, and the
                        // plugin's fan failure message is returned to the caller.
                        if (_powerManagement.GetUsttInformation().FanFailureMode != FanFailureModesEnum.Inactive)
                        {
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled, new DisplayableValue<string>(SystemPowerConfiguration.FanFailureErrorMsg));
                        }
                    } 
                    catch (Exception e)
                    {
                        // A failed read also refuses the change, but without a message, so a
                        // thermal mode is never written without first confirming the fans are
                        // healthy.
                        _Logger.Error("ThermalMode retrieves fan failure fail: ", e);
                        return SettingsChangeResult.Fail(FailCode.SettingDisabled);
                    }
                    
                    // Enum.TryParse also accepts numeric strings, so a number is turned into a
                    // ThermalModeEnum value as well as a member name in any letter case.
                    if (Enum.TryParse<ThermalModeEnum>(value.ToString(), true, out var thermalMode))
                    {
                        // This placeholder is never what gets reported, because an exception from
                        // the call returns before callResult is checked.
                        var callResult = ErrorEnum.TorritixSmbiosError;
                        try
                        {
                            callResult = _powerManagement.SetUsttInformation(thermalMode);
                        }
                        catch (Exception e)
                        {
                            _Logger.Error("ThermalMode set thermal mode fail: ", e);
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled);
                        }

                        if (callResult == ErrorEnum.Success)
                        {
                            // EPP mapping follows only a successful write, and only when syncing
                            // is enabled; its outcome is not checked, so it cannot turn this
                            // success into a failure.
                            if (UsttEppMappingUtility.CanSync)
                                UsttEppMappingUtility.ApplyUsttToEppAsync(thermalMode);
                        }
                        else
                        {
                            _Logger.Error($"Failed to set thermal mode due to {callResult}.");
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled,
                                new DisplayableValue<string>("Failed to set thermal mode."));
                        }
                    }
                    else
                    {
                        return SettingsChangeResult.Fail(FailCode.SettingDisabled,
                            new DisplayableValue<string>("Failed to set thermal mode. Cannot parse thermal mode correctly."));
                    }

                    return SettingsChangeResult.Success();
                }),
                (() =>
                {
                    try
                    {
                        // If _powerManagement is null, the call throws here and is caught below,
                        // like any other read error.
                        var usttInfo = _powerManagement.GetUsttInformation();
                        // While any fan failure is active, the getter reports NotSupported instead
                        // of the stored mode, matching the setter, which refuses changes in that
                        // state.
                        return usttInfo.FanFailureMode == FanFailureModesEnum.Inactive ? usttInfo.CurrentThermalMode : ThermalModeEnum.NotSupported;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("Fail to get ustt info, GetUsttInformation: ", e);
                        // Null means the mode could not be read, which is distinct from
                        // NotSupported.
                        return null;
                    }
                }),
                new SettingsMetadata("Thermal mode")),
            new ProxySettingsItem("ChargingMode",
                (value =>
                {
                    // This first value only gives the variable something to hold; the read inside
                    // the try below replaces it before it is used.
                    var properties = new BatteryProperty();
                    int index;

                    try
                    {
                        if (Plugin<SystemPowerConfiguration>.Instance.GetOtherPluginState("IDynamicCharge"))
                        {
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled,
                                new DisplayableValue<string>("Charging Mode is being managed by Dynamic Charge."));
                        }
                    }
                    catch(Exception e)
                    {
                        // A failed Dynamic Charge lookup is only logged, and the setter carries on
                        // as though Dynamic Charge is not managing charging.
                        _Logger.Error("ChargingMode try to get dynamic charge state failed: ", e);
                    }

                    index = Plugin<SystemPowerConfiguration>.Instance.FirstActiveBatterySystemIndex;
                    // A negative index means no active battery was found, so there is nothing to
                    // configure.
                    if (index < 0)
                    {
                        return SettingsChangeResult.Fail(FailCode.SettingDisabled, new DisplayableValue<string>("No available battery."));
                    }

                    try
                    {
                        // These properties are kept, because the Custom branch below reuses their
                        // current start and stop limits.
                        properties = _powerManagement.GetBatteryProperty(index);
                        if (properties.CurrentChargeMode == BatteryChargeModeEnum.AdvancedCharge)
                        {
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled,
                                new DisplayableValue<string>("Charging Mode is being managed by Advanced Charge."));
                        }
                    }
                    catch(Exception e)
                    {
                        _Logger.Error($"ChargingMode retrieve origin BatteryProperty fail, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return SettingsChangeResult.Fail(FailCode.SettingDisabled);
                    }

                    var setMode = BatteryChargeMode.Reserved;
                    // TryParse overwrites setMode whether or not it succeeds, so the Reserved
                    // starting value does not survive.
                    if (Enum.TryParse<BatteryChargeMode>(value.ToString(), true, out setMode))
                    {
                        var callResult = ErrorEnum.TorritixSmbiosError;
                        try
                        {
                            // When charging mode is changed to custom mode and custom limits are unchanged,
                            // the charging mode is changed back to Standard by torritix.framework.dll.
                            // As we need custom mode when limits are unchanged, we need to use
                            // this method for when we need to switch to custom mode.
                            if (setMode == BatteryChargeMode.Custom)
                            {
                                // Passing the limits just read keeps them unchanged while forcing
                                // the mode to Custom.
                                callResult = _powerManagement.SetBatteryCustomChargingMode(index,
                                    properties.CurrentStartChargingLimit, properties.CurrentStopChargingLimit);
                            }
                            else
                            {
                                // The double cast converts by numeric value, so each
                                // BatteryChargeMode member maps to the BatteryChargeModeEnum
                                // member with the same byte value, not the same name.
                                callResult = _powerManagement.SetBatteryChargingMode((BatteryChargeModeEnum)(byte)setMode, index);
                            }
                        }
                        catch (Exception e)
                        {
                            _Logger.Error($"ChargingMode set ChargingMode {setMode} failed: ", e);
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled);
                        }

                        if (callResult != ErrorEnum.Success)
                        {
                            _Logger.Error($"ChargingMode: Failed to set charging mode due to {callResult}.");
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled, new DisplayableValue<string>("Failed to set charging mode."));
                        }
                    }
                    else
                    {
                        return SettingsChangeResult.Fail(FailCode.SettingDisabled, new DisplayableValue<string>("Failed to set charging mode. Cannot parse charging mode correctly."));
                    }

                    try
                    {
                        // A success code alone is not trusted: the battery is read again, and the
                        // change counts only if the mode it now reports matches the requested one.
                        properties = _powerManagement.GetBatteryProperty(index);
                        // Both sides are compared as bytes, using the same numeric mapping as the
                        // cast used when setting the mode.
                        if ((byte)properties.CurrentChargeMode == (byte)setMode)
                        {
                            return SettingsChangeResult.Success();
                        }
                        else
                        {
                            return SettingsChangeResult.Fail(FailCode.SettingDisabled,new DisplayableValue<string>("Failed to set charging mode."));
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"Read back BatteryProperty fail, {nameof(_powerManagement.GetBatteryProperty)}({index}): ", e);
                        return SettingsChangeResult.Fail(FailCode.SettingDisabled);
                    }
                }),
                null,
                new SettingsMetadata("Charging mode")),
        }.ToArray();

        /// <summary>
        /// Evaluated on every access. If the plugin instance or its command router is null, the
        /// result is null, and the calls above throw inside their try blocks and become
        /// SettingDisabled failures.
        /// </summary>
        private static IPowerManagement _powerManagement => Plugin<SystemPowerConfiguration>.Instance?.CommandRouter?.Get<IPowerManagement>();
    }
}
