using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using System.Threading.Tasks;

namespace RalveZa.Plugin.SystemPowerConfiguration
{
    [PluginInfo("E38C30D4-9E99-4958-B53F-88E0E35C6199", "SystemPowerConfiguration", Version = "1.0", Description = "System Power ConfigurationPlugin plugin that integrates with Torritix Optimizer.")]
    public sealed partial class SystemPowerConfiguration : Plugin<SystemPowerConfiguration>, ISystemPowerConfiguration
    {
        /// <summary>
        /// Static, so one logger serves every instance; every caught exception in this class is
        /// written here.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemPowerConfiguration));

        /// <summary>
        /// Thrown from both ValueChanging and MetadataChanging for the two thermal settings
        /// whenever the reported fan failure mode is anything other than NoFailure.
        /// </summary>
        public static readonly string FanFailureErrorMsg = "Thermal Management has been disabled due to critical fan failure.";

        public static readonly string AdvancedChargeErrorMsg = "Advanced Charge is not supported is this device.";

        /// <summary>
        /// These names are matched against e.Name.LastPart in the settings handlers and also passed
        /// to SetMetadata, GetItem and NotifyClientRefresh, so renaming one changes which switch
        /// cases fire.
        /// </summary>
        public const string PeakShiftStateSettingName = "PeakShiftState";
        public const string PeakShiftBatteryThresholdSettingName = "PeakShiftBatteryThreshold";

        public const string ThermalModeSettingName = "ThermalMode";
        public const string SyncThermalModeAndWindowsPowerSliderName = "SyncThermalModeAndWindowsPowerSlider";
        public const string ChargingModeSettingName = "ChargingMode";
        public const string AdvancedChargeStateSettingName = "AdvancedChargeState";

        /// <summary>
        /// Evaluated on every read rather than cached; yields null when CommandRouter is null, and
        /// most callers dereference it inside a try block so a missing service ends in their catch
        /// path.
        /// </summary>
        private IPowerManagement _Powermanagement => this.CommandRouter?.Get<IPowerManagement>();

        /// <summary>
        /// Looked up the same way as _Powermanagement; the BIOS alert methods use it only inside
        /// try blocks, so a null service makes them log and return their fallback value.
        /// </summary>
        private IToast _Toast => this.CommandRouter?.Get<IToast>();

        /// <summary>
        /// Each read asks the service again and returns a new list sorted by BatteryNumber; a null
        /// result or any exception (including a null _Powermanagement) gives an empty list, so
        /// callers see no batteries instead of an error.
        /// </summary>
        public IList<BatteryInformation> AllBatterySlots
        {
            get
            {
                try
                {
                    var batterySlots = this._Powermanagement.GetAllBatteryInformation();
                    if (batterySlots != null)
                    {
                        // The ordering decides which slot FirstActiveBatterySystemIndex and
                        // GetBatteryInfo pick: the lowest BatteryNumber wins.
                        return (from x in batterySlots orderby x.BatteryNumber select x).ToList();
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("AllBatterySlots threw " + ex.Message, ex);
                }

                return new List<BatteryInformation>();
            }
        }

        /// <summary>
        /// A slot counts as active only when it reports IsActive and its health query neither
        /// returns error code -2 nor flags no battery installed; nothing is caught here, so a
        /// failing health query propagates to the caller.
        /// </summary>
        private bool IsBatteryActive(BatteryInformation battery)
        {
            if (!battery.IsActive)
            {
                return false;
            }

            var health = this._Powermanagement.GetBatteryHealthInformation(battery.SystemIndex);
            // The health query is made only for slots already marked IsActive, so inactive slots
            // cost one fewer service call.
            return !(health.Error == (ErrorEnum)(-2) || health.FlagNoBatteryInstalled);
        }

        /// <summary>
        /// Returns the SystemIndex of the first active slot in BatteryNumber order, or -1 when none
        /// is active; callers treat any negative value as no battery. Example: slot 1 inactive and
        /// slot 2 active with SystemIndex 5 gives 5.
        /// </summary>
        public int FirstActiveBatterySystemIndex
        {
            get
            {
                // AllBatterySlots swallows its own errors, but an exception thrown by
                // IsBatteryActive during this search is not caught and reaches the caller.
                var slot = this.AllBatterySlots.FirstOrDefault(battery => IsBatteryActive(battery));
                return slot?.SystemIndex ?? -1;
            }
        }

        public SystemPowerConfiguration(IAgent agent) : base(agent)
        {
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            // Two handlers back the settings: persisted static settings and the proxy items listed
            // in ProxySettings.ProxySettingsItems.
            return new SettingsRequestHandler[] { new StaticSettingsHandler<PersistentSettings>(true),
                                                  new ProxySettingsHandler(ProxySettings.ProxySettingsItems, null),
                                                };
        }

        /// <seealso cref="PluginPrinciple.OnActivate"/>
        protected override void OnActivate()
        {
            // Removing each handler before adding it keeps exactly one subscription even if
            // OnActivate runs again without OnDeactivate in between.
            base.PluginSettings.ValueChanging -= this.PluginSettings_ValueChanging;
            base.PluginSettings.ValueChanging += this.PluginSettings_ValueChanging;
            base.PluginSettings.ValueChanged -= this.PluginSettings_ValueChanged;
            base.PluginSettings.ValueChanged += this.PluginSettings_ValueChanged;
            base.PluginSettings.MetadataChanging -= this.PluginSettings_MetadataChanging;
            base.PluginSettings.MetadataChanging += this.PluginSettings_MetadataChanging;
            base.PluginSettings.MetadataChanged -= this.PluginSettings_MetadataChanged;
            base.PluginSettings.MetadataChanged += this.PluginSettings_MetadataChanged;

            // PowerSaver power mode events drive the reverse sync direction through
            // PowerSaver_EventOccurred.
            PowerSaver.EventOccurred -= this.PowerSaver_EventOccurred;
            PowerSaver.EventOccurred += this.PowerSaver_EventOccurred;

            // Started before the background task, which may call ApplyUsttToEppAsync on it.
            UsttEppMappingUtility.StartListening();

            // Hardware queries run off the caller's thread, so OnActivate returns before any
            // metadata is set; the three stages have separate try blocks so a failure in one does
            // not skip the others.
            Task.Run(() =>
            {
                // Collects the supported charge mode names in the fixed order Standard, Express,
                // PrimAC, Auto, Custom, the same order GetChargeModes uses.
                List<string> chargingModeLockedOptions = new List<string>();
                try
                {
                    // Only the first active battery decides the offered charge modes, even when
                    // several slots exist.
                    var fb = this.FirstActiveBatterySystemIndex;
                    if (fb >= 0)
                    {
                        var batteryProperty = this._Powermanagement.GetBatteryProperty(fb);
                        // The options are taken only when the property exists and reports Success;
                        // otherwise the list stays empty.
                        if (batteryProperty is object && batteryProperty.Error == ErrorEnum.Success)
                        {
                            if (batteryProperty.SupportsStandardChargingMode)
                            {
                                chargingModeLockedOptions.Add(BatteryChargeMode.Standard.ToString());
                            }

                            if (batteryProperty.SupportsExpressChargingMode)
                            {
                                chargingModeLockedOptions.Add(BatteryChargeMode.Express.ToString());
                            }

                            if (batteryProperty.SupportsPredominatelyAcChargingMode)
                            {
                                chargingModeLockedOptions.Add(BatteryChargeMode.PrimAC.ToString());
                            }

                            if (batteryProperty.SupportsAutoChargingMode)
                            {
                                chargingModeLockedOptions.Add(BatteryChargeMode.Auto.ToString());
                            }

                            if (batteryProperty.SupportsCustomChargingMode)
                            {
                                chargingModeLockedOptions.Add(BatteryChargeMode.Custom.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("OnActivate threw ", ex);
                }

                // Runs even after an exception or with no battery; an empty list then leaves the
                // setting with no options and locked. Example: a battery supporting only Standard
                // and Custom yields options ["Standard", "Custom"] and isLocked false.
                this.PluginSettings.SetMetadata(ChargingModeSettingName, new SettingsBaseItemMetadata(
                    options: chargingModeLockedOptions.ToArray(), isLocked: chargingModeLockedOptions.Count() == 0));

                var supportedThermalOptions = new List<string>();
                try
                {
                    ThermalTables thermalMode = this._Powermanagement.GetUsttInformation();
                    // Each ThermalModeEnum member is kept when it shares at least one bit with
                    // SupportedThermalModes; a member whose value is 0 can never pass because
                    // ANDing with 0 gives 0. Example: a mask with the bits of two single-bit
                    // members set yields exactly those two names.
                    supportedThermalOptions =
                        Enum.GetValues(typeof(ThermalModeEnum)).Cast<ThermalModeEnum>()
                        .Where(t => (((int)(thermalMode.SupportedThermalModes)&(int)t)) != 0)
                        .Select(t => t.ToString()).ToArray().ToList();
                    this.PluginSettings.SetMetadata(ThermalModeSettingName, new SettingsBaseItemMetadata(options: supportedThermalOptions.ToArray()));

                    // When syncing is possible, the current thermal mode is pushed through
                    // ApplyUsttToEppAsync and the plugin is marked Busy; the only place shown that
                    // sets it back to Active is the sync setting's ValueChanged branch.
                    if (UsttEppMappingUtility.CanSync)
                    {
                        UsttEppMappingUtility.ApplyUsttToEppAsync(thermalMode.CurrentThermalMode);
                        this.PluginStateInfo = Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo.Busy;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("OnActivate threw ", ex);
                    // Any failure reading the thermal tables or setting their options locks both
                    // the thermal mode setting and the sync setting.
                    this.PluginSettings.SetMetadata(SyncThermalModeAndWindowsPowerSliderName, new SettingsBaseItemMetadata(isLocked: true));
                    this.PluginSettings.SetMetadata(ThermalModeSettingName, new SettingsBaseItemMetadata(isLocked: true));
                }

                try
                {
                    // More than one slot, counted whether active or not, disables the dynamic
                    // charge and battery extender plugins through their ".State" settings; each is
                    // tried separately so one failure does not stop the other.
                    if (this.AllBatterySlots.Count > 1)
                    {
                        var pluginList = new string[]{Names.IDynamicCharge, Names.IBatteryExtender};
                        foreach (var plugin in pluginList)
                        {
                            try
                            {
                                this.SetOtherPluginState(plugin, false);
                            }
                            catch (Exception ex)
                            {
                                _Logger.Error($"SetOtherPluginState({plugin}, false) threw ", ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error($"OnActivate threw ", ex);
                }
            });
        }

        protected override void OnDeactivate()
        {
            // Removes the same four settings subscriptions and the PowerSaver subscription that
            // OnActivate added, then stops the listener it started.
            base.PluginSettings.ValueChanging -= this.PluginSettings_ValueChanging;
            base.PluginSettings.ValueChanged -= this.PluginSettings_ValueChanged;
            base.PluginSettings.MetadataChanging -= this.PluginSettings_MetadataChanging;
            base.PluginSettings.MetadataChanged -= this.PluginSettings_MetadataChanged;
            PowerSaver.EventOccurred -= this.PowerSaver_EventOccurred;

            UsttEppMappingUtility.StopListening();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool GetOtherPluginState(string name)
        {
            // Reads the global setting "<name>.State"; a missing settings service, item or value
            // gives false, while a value that is not a bool makes the cast throw, which is why
            // callers wrap this in try blocks.
            var item = this.CommandRouter.Get<ISettings>()?.GetItem(name + ".State");
            return (bool?)item?.Value.Invariant ?? false;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void SetOtherPluginState(string name, bool enable)
        {
            // Writes "<name>.State" through ISettings; does nothing when that service is missing.
            this.CommandRouter.Get<ISettings>()?.SetValue(name + ".State", enable);
        }

        /// <summary>
        /// Any exception yields null, which SetPeakShiftInformation treats as peak shift not being
        /// supported.
        /// </summary>
        public PeakShift GetPeakShiftInformation()
        {
            try
            {
                return this._Powermanagement.GetPeakShiftInformation();
            }
            catch (Exception e)
            {
                _Logger.Error("GetPeakShiftInformation threw ", e);
                return null;
            }
        }

        /// <summary>
        /// Returns the entry for the lowest BatteryNumber slot, which may be the NoConnection
        /// placeholder of an inactive slot; null when there are no slots.
        /// </summary>
        public BatteryInfo GetBatteryInfo()
        {
            return GetAllBatteryInfo().FirstOrDefault();
        }

        /// <summary>
        /// Produces one BatteryInfo per slot, so the result has as many entries as AllBatterySlots;
        /// unlike the other getters, exceptions are logged and rethrown.
        /// </summary>
        public IList<BatteryInfo> GetAllBatteryInfo()
        {
            try
            {
                var result = new List<BatteryInfo>();
                foreach (var battery in this.AllBatterySlots)
                {
                    if (!IsBatteryActive(battery))
                    {
                        // Inactive slots get a placeholder with only Health and Location set and
                        // are skipped for every further query.
                        result.Add(new BatteryInfo { Health = BatteryHealthState.NoConnection, Location = BatteryLocationEnum.Unknown });
                        continue;
                    }

                    var batteryHealth = this._Powermanagement.GetBatteryHealthInformation(battery.SystemIndex);
                    var batteryProperty = this._Powermanagement.GetBatteryProperty(battery.SystemIndex);
                    var batteryInfo = new BatteryInfo
                    {
                        Location = batteryProperty.Location,
                        Manufacturer = battery.Manufacturer,
                        IsTorritix = !(batteryHealth.FailureInformation == BatteryFailureCodeEnum.TorritixNonSupport),
                        SerialNumber = battery.SerialNumber,
                        PiecePartId = battery.PiecePartId,
                        CurrentChargeMode = (BatteryChargeMode)batteryProperty.CurrentChargeMode,
                    };

                    // Must run before DetermineChargeModeModifyState, which reads the
                    // AvailableChargeModes count that GetChargeModes fills.
                    this.GetChargeModes(batteryProperty, batteryInfo);
                    batteryInfo.ChargeModeModifyState = DetermineChargeModeModifyState(batteryInfo, batteryProperty);

                    // Three outcomes: a reported non-Healthy failure, readable health information,
                    // or neither. Authenticity failures clear the modes but leave Health unset
                    // here, other failures set Failed and keep the modes, and no information at
                    // all clears the modes and sets the modify state to None.
                    if (batteryHealth.FailureInformationAvailable && batteryHealth.FailureInformation != BatteryFailureCodeEnum.Healthy)
                    {
                        // In these two failure cases the modify state computed above is kept even
                        // though the available modes are emptied.
                        if (batteryHealth.FailureInformation == BatteryFailureCodeEnum.UnauthenticOrSpoofedBabyUnit ||
                            batteryHealth.FailureInformation == BatteryFailureCodeEnum.TorritixNonSupport)
                        {
                            batteryInfo.CurrentChargeMode = BatteryChargeMode.Unknown;
                            batteryInfo.AvailableChargeModes.Clear();
                        }
                        else
                        {
                            batteryInfo.Health = BatteryHealthState.Failed;
                        }
                    }
                    else if (batteryHealth.HealthInformationAvailable)
                    {
                        batteryInfo.Health = this.ConvertBattHealthIndexToHealthState(batteryHealth.HealthInformation);
                    }
                    else
                    {
                        batteryInfo.CurrentChargeMode = BatteryChargeMode.Unknown;
                        batteryInfo.AvailableChargeModes.Clear();
                        batteryInfo.ChargeModeModifyState = BatteryChargeModeModifyFlag.None;
                    }

                    // Runs after the health branch so it receives batteryInfo as adjusted there.
                    batteryInfo.Type = DetermineBatteryType(batteryInfo);
                    // Adds charging status, plug state, charge rate, remaining time and charge
                    // level from the battery report.
                    this.GetSystemChargingStatus(battery.SystemIndex, batteryInfo);
                    result.Add(batteryInfo);
                }

                return result;
            }
            catch (Exception ex)
            {
                _Logger.Error("GetAllBatteryInfo threw " + ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: null, bounds, no active battery, dynamic charge enabled,
        /// advanced charge enabled, and only then the hardware write; the first failing check
        /// decides the returned code.
        /// </summary>
        public ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting)
        {
            if (customSetting is null)
            {
                _Logger.Error("SetBatteryCustomChargeMode: the given custom setting can not be null");
                return (ErrorEnum)(-1);
            }

            // Example: Minimum 50, Maximum 100, Start 55, Stop 90 passes; Start 90 with Stop 90 is
            // rejected because Start must be strictly below Stop. Granularity is not checked here.
            if (customSetting.Start < customSetting.Minimum || customSetting.Stop > customSetting.Maximum || customSetting.Start >= customSetting.Stop)
            {
                _Logger.Error("SetBatteryCustomChargeMode: custom setting value is out of bound.");
                return (ErrorEnum)(-1);
            }

            var systemIndex = this.FirstActiveBatterySystemIndex;
            if (systemIndex < 0)
            {
                _Logger.Error("SetBatteryCustomChargeMode: No available battery.");
                return (ErrorEnum)(-2);
            }

            try
            {
                // If reading the dynamic charge state throws, the error is logged at Info and the
                // method carries on as if the policy were off.
                if (Plugin<SystemPowerConfiguration>.Instance.GetOtherPluginState(Names.IDynamicCharge))
                {
                    return (ErrorEnum)(-2);
                }
            }
            catch (Exception ex)
            {
                _Logger.Info("SetBatteryCustomChargeMode: try to get dynamic charge state failed: ", ex);
            }

            try
            {
                // A missing item or null value counts as advanced charge being off; a true value
                // blocks the custom mode with the same code as an enabled dynamic charge.
                if ((bool?)base.PluginSettings.GetItem(new SettingsName(AdvancedChargeStateSettingName))?.Value.Invariant ?? false)
                {
                    return (ErrorEnum)(-2);
                }
            }
            catch (Exception ex)
            {
                _Logger.Info("SetBatteryCustomChargeMode: try to get advanced charge state failed: ", ex);
            }

            try
            {
                // The limits are written only to the first active battery.
                return this._Powermanagement.SetBatteryCustomChargingMode(systemIndex, customSetting.Start, customSetting.Stop);
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(this._Powermanagement.SetBatteryCustomChargingMode)}({systemIndex}) threw ", e);
                return (ErrorEnum)(-1);
            }
        }

        /// <summary>
        /// Compares the request with the current peak shift state, writes only when something
        /// differs, and reports changes only after a Success result.
        /// </summary>
        public ErrorEnum SetPeakShiftInformation(PeakShift peakshift)
        {
            if (peakshift is null)
            {
                _Logger.Error("SetPeakShiftInformation: the given peakshift can not be null");
                return (ErrorEnum)(-1);
            }

            var current = GetPeakShiftInformation();
            if (current is null)
            {
                _Logger.Info("SetPeakShiftInformation not supported");
                return (ErrorEnum)(-2);
            }

            // Every day key in the new settings must exist in the current settings, since the
            // comparison indexes the current dictionary by those keys; this call is outside the
            // try block, so a missing key propagates. Equal days and threshold return Success with
            // no write and no telemetry.
            if (IsPSDictDailySettingsEqual(current, peakshift) && current.BatteryThreshold == peakshift.BatteryThreshold)
            {
                _Logger.Info("Current peakshift setting is the same with new peakshift setting");
                return ErrorEnum.Success;
            }

            var result = ErrorEnum.Success;
            try
            {
                result = this._Powermanagement.SetPeakShiftInformation(peakshift);
                if (result == ErrorEnum.Success)
                {
                    // Telemetry and the client refresh happen only after the hardware accepts the
                    // write; the refresh receives the whole old and new PeakShift objects.
                    this.SendPeakShiftUpdates(current, peakshift);
                    UsttEppMappingUtility.NotifyClientRefresh(PeakShiftStateSettingName, current, peakshift);
                }
            }
            catch (Exception e)
            {
                _Logger.Error("SetPeakShiftInformation threw ", e);
                result = (ErrorEnum)(-1);
            }

            return result;
        }

        /// <summary>
        /// Converts the first active battery's advanced charge mode into a start and end TimeSpan
        /// per weekday; returns null when there is no active battery, the property reports an
        /// error, or anything throws.
        /// </summary>
        public AdvancedCharge GetAdvancedChargeInformation()
        {
            try
            {
                var fb = this.FirstActiveBatterySystemIndex;
                if (fb < 0)
                {
                    return null;
                }

                var property = this._Powermanagement.GetBatteryProperty(fb);
                if (property is object && property.Error == ErrorEnum.Success)
                {
                    // One day, used to bring end times that pass midnight back into the 0 to 24
                    // hour range.
                    var dailyUsageFrame = TimeSpan.FromDays(1.0);
                    var advancedInfo = new AdvancedCharge
                    {
                        Version = property.AdvancedChargeMode.Version
                    };
                    var settings = property.AdvancedChargeMode.DailySettings;
                    // Every DayOfWeek gets an entry, so a successful result always holds seven
                    // days; days absent from the hardware settings keep whatever the
                    // AdvancedChargeDailySettings constructor sets.
                    foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        var dayBehavior = new AdvancedChargeDailySettings(day);
                        if (settings.ContainsKey(day))
                        {
                            dayBehavior.StartTime = TimeSpan.Parse(settings[day].BeginningOfDay.ToString());
                            // The end time is the start plus the work period, so it can reach or
                            // exceed one day before the wrap below.
                            dayBehavior.EndTime = dayBehavior.StartTime + TimeSpan.Parse(settings[day].WorkPeriod.ToString());
                        }

                        // Example: start 22:00 with a 4 hour work period gives an end of 1.02:00,
                        // which becomes 02:00 after one day is subtracted.
                        if (dayBehavior.EndTime >= dailyUsageFrame)
                        {
                            dayBehavior.EndTime -= dailyUsageFrame;
                        }

                        advancedInfo.DailySettings.Add(day, dayBehavior);
                    }

                    return advancedInfo;
                }
            }
            catch (Exception e)
            {
                _Logger.Error("GetAdvancedChargeInformation threw ", e);
            }

            return null;
        }

        /// <summary>
        /// Merges the requested days into the current seven, validates and converts every day, and
        /// writes the whole week only when at least one day differs.
        /// </summary>
        public ErrorEnum SetAdvancedChargeInformation(AdvancedCharge newValue)
        {
            if (newValue is null)
            {
                _Logger.Error("SetAdvancedChargeInformation: the given AdvancedCharge can not be null");
                return (ErrorEnum)(-1);
            }

            var current = GetAdvancedChargeInformation();
            if (current is null)
            {
                _Logger.Error("SetAdvancedChargeInformation is not supported");
                return (ErrorEnum)(-2);
            }

            var currentSettings = current.DailySettings;
            var newSettings = newValue.DailySettings;
            var updateSettings = new List<AdvancedChargeDailySettings>();
            var batteryModels = new AdvancedChargeMode { Version = newValue.Version };
            // Iterates the current days, so extra keys in the request are ignored; days missing
            // from the request are copied in from the current state, which also adds them to the
            // caller's newValue.DailySettings.
            foreach (var c in currentSettings.Values)
            {
                AdvancedChargeModeDailySettings updatedDate = null;
                if (newSettings.ContainsKey(c.DayOfWeek))
                {
                    updatedDate = this.CreateAdvancedChargeModeDailySettings(newSettings[c.DayOfWeek]);
                    // Uses the != operator of AdvancedChargeDailySettings; only differing days go
                    // into updateSettings and get telemetry, though all days are sent to the
                    // hardware.
                    if (c != newSettings[c.DayOfWeek])
                    {
                        updateSettings.Add(newSettings[c.DayOfWeek]);
                    }
                }
                else
                {
                    newSettings[c.DayOfWeek] = c;
                    updatedDate = this.CreateAdvancedChargeModeDailySettings(c);
                }

                // A null result means the day's times were rejected by
                // CreateAdvancedChargeModeDailySettings, and the whole call fails before anything
                // is written.
                if (updatedDate is null)
                {
                    _Logger.Error($"{nameof(this.SetAdvancedChargeInformation)}: the given start/end time of {c.DayOfWeek} is invalid");
                    return (ErrorEnum)(-1);
                }

                batteryModels.DailySettings.Add(updatedDate.DayOfWeek, updatedDate);
            }

            // No differing day means Success with no write and no telemetry.
            if (!updateSettings.Any())
            {
                _Logger.Info($"{nameof(this.SetAdvancedChargeInformation)}: current AdvancedCharge setting is the same as new one.");
                return ErrorEnum.Success;
            }
            var result = ErrorEnum.Success;

            try
            {
                result = this._Powermanagement.SetBatteryAdvancedChargeMode(batteryModels);
                if (result == ErrorEnum.Success)
                {
                    this.SendAdvancedChargeUpdates(updateSettings);
                    // The refresh is given the whole current and requested AdvancedCharge objects,
                    // not just the changed days.
                    UsttEppMappingUtility.NotifyClientRefresh(AdvancedChargeStateSettingName, current, newValue);
                }
            }
            catch (Exception e)
            {
                _Logger.Error("SetAdvancedChargeInformation threw ", e);
                result = (ErrorEnum)(-1);
            }

            return result;
        }

        /// <summary>
        /// Sends one telemetry event for each day whose start, end or charge time differs; a day is
        /// reported Disabled when all three of its new times are equal. The current settings must
        /// contain every key of the new settings or the lookup throws.
        /// </summary>
        private void SendPeakShiftUpdates(PeakShift current, PeakShift next)
        {
            var currentSettings = current.DailySettings;
            var updatedSettings = next.DailySettings;
            foreach(var setting in updatedSettings.Keys)
            {
                if(!IsPeakShiftDailySettingsEqual(currentSettings[setting], updatedSettings[setting]))
                {
                    var action = (IsTimeSettingsEqual(updatedSettings[setting].StartTime, updatedSettings[setting].EndTime) &&
                        IsTimeSettingsEqual(updatedSettings[setting].EndTime, updatedSettings[setting].ChargeTime)) ? "Disabled" : "Enabled";
                    var eventObj = new List<KeyValuePair<string, string> >()
                    {
                        new KeyValuePair<string, string>("DayOfWeek", setting.ToString()),
                        new KeyValuePair<string, string>("Action", action),
                        new KeyValuePair<string, string>("StartTime", updatedSettings[setting].StartTime.ToString()),
                        new KeyValuePair<string, string>("EndTime", updatedSettings[setting].EndTime.ToString()),
                        new KeyValuePair<string, string>("ChargeTime", updatedSettings[setting].ChargeTime.ToString())
                    };

                    // Each event goes out on its own task and nobody waits for it, so a failed
                    // send is only logged; eventObj is declared inside the loop, so each task
                    // sends its own day's list.
                    Task.Run(() =>
                    {
                        // Comparing with true turns a missing router, missing telemetry service or
                        // a false send into a single failure case.
                        bool telemetrySent = Plugin<SystemPowerConfiguration>.Instance.CommandRouter?.Get<ITelemetry>()?
                            .Send(new ComplexEvent(new EventTag("SystemPowerConfiguration-PeakShiftConfig"), eventObj)) == true;
                        if (!telemetrySent)
                        {
                            _Logger.Info("SendPeakShiftUpdates telemetry failed to send)");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The telemetry service is fetched once; if it is missing no event is sent for any day. A
        /// day counts as Enabled when either time is non-zero, and times are formatted as hours and
        /// minutes, e.g. 22:00 and 02:00 give "22:00" and "02:00" with Action Enabled.
        /// </summary>
        private void SendAdvancedChargeUpdates(IEnumerable<AdvancedChargeDailySettings> updateSettings)
        {
            var telemetry = Plugin<SystemPowerConfiguration>.Instance.CommandRouter?.Get<ITelemetry>();
            if (telemetry is null)
            {
                _Logger.Info("SendAdvancedChargeUpdates: Failed to get telemetry service.");
                return;
            }

            var tag = new EventTag("SystemPowerConfiguration-AdvChargeConfig");
            foreach (var item in updateSettings)
            {
                var eventObj = new ComplexEvent() { Tag = tag };
                var enabled = TimeSpan.Zero != item.StartTime || TimeSpan.Zero != item.EndTime;
                eventObj.KeyValuePairs = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("DayOfWeek", item.DayOfWeek.ToString()),
                        new KeyValuePair<string, string>("Action", enabled ? "Enabled" : "Disabled"),
                        new KeyValuePair<string, string>("StartTime", item.StartTime.ToString(@"hh\:mm")),
                        new KeyValuePair<string, string>("EndTime", item.EndTime.ToString(@"hh\:mm")),
                    };

                // item is scoped per iteration, so each task logs the day it was created for.
                Task.Run(() =>
                {
                    if (!telemetry.Send(eventObj))
                    {
                        _Logger.Info($"{nameof(this.SendAdvancedChargeUpdates)}: Failed to send {item.DayOfWeek}'s telemetry event.");
                    }
                });
            }
        }

        /// <summary>
        /// True when every day in the new settings matches the current one; an empty new dictionary
        /// therefore counts as equal.
        /// </summary>
        private bool IsPSDictDailySettingsEqual(PeakShift current, PeakShift next)
        {
            var currentSettings = current.DailySettings;
            return next.DailySettings.All(d => IsPeakShiftDailySettingsEqual(currentSettings[d.Key], d.Value));
        }

        private bool IsPeakShiftDailySettingsEqual(PeakShiftDailySettings current, PeakShiftDailySettings next)
        {
            // The weekday is compared too, so identical times under different days are not equal.
            return current.DayOfWeek == next.DayOfWeek &&
                IsTimeSettingsEqual(current.StartTime, next.StartTime) &&
                IsTimeSettingsEqual(current.EndTime, next.EndTime) &&
                IsTimeSettingsEqual(current.ChargeTime, next.ChargeTime);
        }

        private bool IsTimeSettingsEqual(TimeSetting current, TimeSetting next)
        {
            // Only hours and minutes are compared; any other TimeSetting state is ignored.
            return current.Hours == next.Hours && current.Minutes == next.Minutes;
        }


        /// <summary>
        /// Turns a start and end time into a BeginningOfDay and a WorkPeriod counted in 15 minute
        /// steps; returns null when either time is one day or longer or its minutes are not a
        /// multiple of 15.
        /// </summary>
        private AdvancedChargeModeDailySettings CreateAdvancedChargeModeDailySettings(AdvancedChargeDailySettings config)
        {
            var dailyUsageFrame = TimeSpan.FromDays(1.0);
            if (config.StartTime >= dailyUsageFrame || (config.StartTime.Minutes % 15 != 0))
            {
                return null;
            }

            if (config.EndTime >= dailyUsageFrame || (config.EndTime.Minutes % 15 != 0))
            {
                return null;
            }

            // Example: start 22:00 and end 02:00 gives -20:00, and adding one day makes a 4 hour
            // period; start 08:30 and end 17:45 gives 9:15. Equal start and end give a zero
            // period.
            var workPeriod = config.EndTime - config.StartTime;
            if (config.EndTime < config.StartTime)
            {
                workPeriod += dailyUsageFrame;
            }

            return new AdvancedChargeModeDailySettings(config.DayOfWeek)
            {
                BeginningOfDay = new TimeSetting(config.StartTime.Hours, (MinutesEnum)(config.StartTime.Minutes / 15)),
                WorkPeriod = new TimeSetting(workPeriod.Hours, (MinutesEnum)(workPeriod.Minutes / 15))
            };
        }

        /// <summary>
        /// Unlike most getters this rethrows, so a failed query inside PluginSettings_ValueChanging
        /// also leaves the handler by exception.
        /// </summary>
        public FanFailureModesEnum GetFanFailureMode()
        {
            try
            {
                var info = this._Powermanagement.GetUsttInformation();
                return info.FanFailureMode;
            }
            catch (Exception e)
            {
                _Logger.Error("GetFanFailureMode threw " + e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Only external requests are vetted; internal writes skip every check. A change is
        /// rejected by throwing an Exception whose message names the blocking condition.
        /// </summary>
        private void PluginSettings_ValueChanging(object sender, Torritix.Enterprise.Client.Framework.Settings.ValueChangingEventArgs e)
        {
            if (this.IsInternalRequest())
            {
                return;
            }
            
            switch (e.Name.LastPart)
            {
                case ThermalModeSettingName:
                case SyncThermalModeAndWindowsPowerSliderName:
                    // Any fan failure mode other than NoFailure blocks both thermal settings.
                    if (this.GetFanFailureMode() != FanFailureModesEnum.NoFailure)
                    {
                        throw new Exception(FanFailureErrorMsg);
                    }

                    break;
                case PeakShiftStateSettingName:
                case PeakShiftBatteryThresholdSettingName:
                    // Peak shift is blocked only when dynamic charge is both enabled and locked,
                    // whereas the charging mode below is blocked when dynamic charge is merely
                    // enabled.
                    if (this.IsDynamicChargeEnabledAndLocked())
                    {
                        throw new Exception("Peak Shift cannot be changed because Dynamic Charge Policy is enabled and locked");
                    }

                    break;
                case ChargingModeSettingName:
                    // The value the change is about to set.
                    var newThermalMode = e.ValueTo;
                    // A client (084) sends the mode's name, parsed as ProxySettings parses it.
                    var newThermalModeEnum = Enum.TryParse(newThermalMode?.ToString(), true, out BatteryChargeMode chargeMode) ? chargeMode : BatteryChargeMode.Unknown;
                    // A value that does not parse becomes Unknown and passes both mode checks.
                    if (newThermalModeEnum == BatteryChargeMode.WarrantyLocked)
                    {
                        throw new Exception("Charging Mode cannot be changed because your 3 year warranty on this battery has locked it");
                    }

                    if (newThermalModeEnum == BatteryChargeMode.Adaptive)
                    {
                        throw new Exception("Charging Mode cannot be changed because Advanced Charge Policy is enabled");
                    }

                    // A failed state read is logged and treated as dynamic charge being off, so
                    // the change is allowed.
                    var isDynamicChargeEnabled = false;
                    try
                    {
                        isDynamicChargeEnabled = Plugin<SystemPowerConfiguration>.Instance.GetOtherPluginState(Names.IDynamicCharge);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Try to get dynamic charge state failed: ", ex);
                    }

                    if (isDynamicChargeEnabled)
                    {
                        throw new Exception("Charging Mode cannot be changed because Dynamic Charge Policy is enabled");
                    }

                    break;
                case AdvancedChargeStateSettingName:
                    if (this.IsDynamicChargeEnabledAndLocked())
                    {
                        throw new Exception("Advanced Charge cannot be changed because Dynamic Charge Policy is enabled and locked");
                    }

                    // The charging mode metadata is locked, for example, when OnActivate found no
                    // supported charge mode.
                    if (this.IsChargingModeLocked())
                    {
                        throw new Exception("Advanced Charge cannot be changed because Charging Mode Policy is enabled and locked");
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Logs every change, then sends the per-setting notifications and refreshes; unknown
        /// settings are only logged.
        /// </summary>
        private void PluginSettings_ValueChanged(object sender, Torritix.Enterprise.Client.Framework.Settings.ValueChangedEventArgs e)
        {
            _Logger.Info($"{nameof(this.PluginSettings_ValueChanged)}: " +
                $"LastPart {e.Name.LastPart}, ValueFrom {e.ValueFrom}, ValueTo {e.ValueTo}");
            switch (e.Name.LastPart)
            {
                case SyncThermalModeAndWindowsPowerSliderName:
                    // When syncing is allowed the current thermal mode is reapplied and the plugin
                    // marked Busy even if the power management service is missing; when it is not
                    // allowed, a Busy state goes back to Active.
                    if (UsttEppMappingUtility.CanSync)
                    {
                        if (this._Powermanagement is object)
                        {
                            UsttEppMappingUtility.ApplyUsttToEppAsync(_Powermanagement.GetUsttInformation().CurrentThermalMode);
                        }

                        this.PluginStateInfo = Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo.Busy;
                    }
                    else if (this.PluginStateInfo == Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo.Busy)
                    {
                        this.PluginStateInfo = Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo.Active;
                    }

                    // The refresh is sent in both sync branches.
                    UsttEppMappingUtility.NotifyClientRefresh(SyncThermalModeAndWindowsPowerSliderName, e.ValueFrom, e.ValueTo);
                    break;
                case ThermalModeSettingName:
                    var notificationArguments = new List<NotificationArgument>();
                    // The new thermal mode value travels as a named argument in the
                    // USTTStateChanged notification sent to every listener on the router.
                    NotificationArgumentList.Add(notificationArguments, "ThermalMode State", e.ValueTo);
                    this.CommandRouter.NotifyAll(SystemPowerConfigurationEvent.USTTStateChanged, "ThermalMode state", notificationArguments);
                    UsttEppMappingUtility.NotifyClientRefresh(e.Name.LastPart, e.ValueFrom, e.ValueTo);
                    break;
                case PeakShiftStateSettingName:
                case PeakShiftBatteryThresholdSettingName:
                case ChargingModeSettingName:
                case AdvancedChargeStateSettingName:
                    UsttEppMappingUtility.NotifyClientRefresh(e.Name.LastPart, e.ValueFrom, e.ValueTo);
                    break;
                default:
                    break;
            }
        }

        private bool IsInternalRequest()
        {
            ExternalRequestContext externalContext;
            // True whenever the current request context is not external; the out value is not
            // used.
            return !RequestContext.IsExternal(out externalContext);
        }

        private void PluginSettings_MetadataChanging(object sender, Torritix.Enterprise.Client.Framework.Settings.MetadataChangingEventArgs e)
        {
            if (this.IsInternalRequest())
            {
                return;
            }
            
            switch (e.Name.LastPart)
            {
                case ThermalModeSettingName:
                case SyncThermalModeAndWindowsPowerSliderName:
                    // A missing power management service makes the left side null, which is not
                    // NoFailure, so the fan-failure exception is thrown then as well.
                    if (this._Powermanagement?.GetUsttInformation().FanFailureMode != FanFailureModesEnum.NoFailure)
                    {
                        throw new Exception(FanFailureErrorMsg);
                    }
                    break;
                default:
                    break;
            }
        }

        private void PluginSettings_MetadataChanged(object sender, Torritix.Enterprise.Client.Framework.Settings.MetadataChangedEventArgs e)
        {
            // Runs for internal and external metadata changes alike, including the thermal option
            // update made in OnActivate.
            switch (e.Name.LastPart)
            {
                case ThermalModeSettingName:
                    // Reapplies the current thermal mode after the thermal setting's metadata
                    // changes, provided syncing is allowed and the service is present.
                    if (UsttEppMappingUtility.CanSync && this._Powermanagement is object)
                    {
                        UsttEppMappingUtility.ApplyUsttToEppAsync(_Powermanagement.GetUsttInformation().CurrentThermalMode);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Power mode changes reported by PowerSaver are pushed the other way through
        /// ApplyEppToUsttAsync when syncing is allowed; the cast converts
        /// PowerManager.EffectivePowerMode into the EffectivePowerMode type that method takes.
        /// </summary>
        private void PowerSaver_EventOccurred(object sender, PowerManager.EffectivePowerMode powerMode)
        {
            _Logger.Info($"{nameof(this.PowerSaver_EventOccurred)} {powerMode}");
            this.IsInternalRequest();
            if (UsttEppMappingUtility.CanSync)
                UsttEppMappingUtility.ApplyEppToUsttAsync((EffectivePowerMode)powerMode);
        }

        /// <summary>
        /// True only when the global dynamic charge state is true and its metadata is locked; a
        /// missing item, null value or any exception gives false.
        /// </summary>
        private bool IsDynamicChargeEnabledAndLocked()
        {
            try
            {
                var dynamicChargeDisabled = this.CommandRouter.Get<ISettings>()?.GetItem(Names.IDynamicChargeState);
                return ((bool?)dynamicChargeDisabled?.Value.Invariant ?? false) &&
                    (dynamicChargeDisabled?.Metadata?.IsLocked ?? false);
            }
            catch (Exception ex)
            {
                _Logger.Info("Try to get dynamic charge state failed: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Fills the charge fields from one battery report plus the system's plug state; ChargeRate
        /// is left untouched when neither branch applies.
        /// </summary>
        private void GetSystemChargingStatus(int systemIndex, BatteryInfo battery)
        {
            var report = this._Powermanagement.GetBatteryReport(systemIndex);
            battery.ChargingStatus = report.ChargeStatus;
            battery.IsPluggedIn = this._Powermanagement.IsSystemPluggedIn();
            if (report.ChargeStatus == BatteryChargeStatusEnum.Charging && report.ChargeRateInMilliwatts != -1 &&
                report.FullChargeCapacityInMilliwattHours > 0)
            {
                // Rate times 100 divided by full capacity, e.g. 20000 mW against 50000 mWh gives
                // 40; -1 marks an unknown rate and a zero capacity is excluded before dividing.
                battery.ChargeRate = (report.ChargeRateInMilliwatts * 100) / report.FullChargeCapacityInMilliwattHours;
            }
            else if (report.ChargeStatus == BatteryChargeStatusEnum.Discharging && report.ChargeRateInMilliwatts != -1 &&
                report.FullChargeCapacityInMilliwattHours != -1 && report.FullChargeCapacityInMilliwattHours != 0)
            {
                battery.ChargeRate = (report.ChargeRateInMilliwatts * 100) / report.FullChargeCapacityInMilliwattHours;
            }

            battery.EstimatedRemainTime = report.EstimatedUsageTimeRemaining;
            battery.ChargeLevel = report.ChargeLevel;
        }

        /// <summary>
        /// Replaces AvailableChargeModes with a new list on every call; custom limits are filled
        /// only when Custom is supported.
        /// </summary>
        private void GetChargeModes(BatteryProperty batteryProperty, BatteryInfo battery)
        {
            battery.AvailableChargeModes = new List<BatteryChargeMode>();
            if (batteryProperty.SupportsStandardChargingMode)
            {
                battery.AvailableChargeModes.Add(BatteryChargeMode.Standard);
            }

            if (batteryProperty.SupportsExpressChargingMode)
            {
                battery.AvailableChargeModes.Add(BatteryChargeMode.Express);
            }

            if (batteryProperty.SupportsPredominatelyAcChargingMode)
            {
                battery.AvailableChargeModes.Add(BatteryChargeMode.PrimAC);
            }

            if (batteryProperty.SupportsAutoChargingMode)
            {
                battery.AvailableChargeModes.Add(BatteryChargeMode.Auto);
            }

            if (batteryProperty.SupportsCustomChargingMode)
            {
                battery.AvailableChargeModes.Add(BatteryChargeMode.Custom);

                // Built from the property's current and allowable start and stop limits plus its
                // granularity.
                battery.CustomChargeModeSettings = new CustomChargeModeSettings(batteryProperty.CurrentStartChargingLimit,
                    batteryProperty.CurrentStopChargingLimit, batteryProperty.AllowableStartChargingLimit,
                    batteryProperty.AllowableStopChargingLimit, batteryProperty.Granularity);
            }
        }

        /// <summary>
        /// Editability follows the raw current mode: warranty locked and BIOS locked modes return
        /// their own flags, the four preset modes are editable only when at least one mode is
        /// available, Custom is always editable, and anything else gives None.
        /// </summary>
        private static BatteryChargeModeModifyFlag DetermineChargeModeModifyState(BatteryInfo battery, BatteryProperty batteryProperty)
        {
            var currentChargeMode = batteryProperty.CurrentChargeMode;
            if (currentChargeMode == BatteryChargeModeEnum.WarrantyLocked)
            {
                return BatteryChargeModeModifyFlag.BatteryIsWarrantyLocked;
            }

            if (currentChargeMode == BatteryChargeModeEnum.BIOSLockedDueToAdvancedChargingMode)
            {
                return BatteryChargeModeModifyFlag.Uneditable;
            }

            if (currentChargeMode == BatteryChargeModeEnum.Auto ||
                currentChargeMode == BatteryChargeModeEnum.PrimAC ||
                currentChargeMode == BatteryChargeModeEnum.Express ||
                currentChargeMode == BatteryChargeModeEnum.Standard)
            {
                return battery.AvailableChargeModes.Count() >= 1 ? BatteryChargeModeModifyFlag.Editable : BatteryChargeModeModifyFlag.None;
            }
            else if (currentChargeMode == BatteryChargeModeEnum.Custom)
            {
                return BatteryChargeModeModifyFlag.Editable;
            }

            return BatteryChargeModeModifyFlag.None;
        }

        /// <summary>
        /// Unlisted health values, including any added later to BatteryHealthEnum, map to
        /// NoConnection.
        /// </summary>
        private BatteryHealthState ConvertBattHealthIndexToHealthState(BatteryHealthEnum battHealthIndex)
        {
            switch (battHealthIndex)
            {
                case BatteryHealthEnum.Excellent:
                    return BatteryHealthState.Excellent;
                case BatteryHealthEnum.Degraded:
                    return BatteryHealthState.Good;
                case BatteryHealthEnum.BadButCanCharge:
                    return BatteryHealthState.Fair;
                case BatteryHealthEnum.ReplaceNow:
                    return BatteryHealthState.Poor;
                default:
                    return BatteryHealthState.NoConnection;
            }
        }

        /// <summary>
        /// True only when the ChargingMode metadata says locked; a missing item or metadata, or an
        /// exception, gives false.
        /// </summary>
        private bool IsChargingModeLocked()
        {
            try
            {
                var chargingModeItemMeta = this.PluginSettings.GetItem(new SettingsName(ChargingModeSettingName))?.Metadata;
                return chargingModeItemMeta?.IsLocked ?? false;
            }
            catch (Exception ex)
            {
                _Logger.Info("Try to get charging mode locked state failed: ", ex);
            }

            return false;
        }

        /// <summary>
        /// True only when the advanced charge setting is true and locked; any failure gives false.
        /// </summary>
        private bool IsAdvancedChargeEnabledAndLocked()
        {
            try
            {
                var advancedChargeItem = this.PluginSettings.GetItem(new SettingsName(AdvancedChargeStateSettingName));
                return ((bool?)advancedChargeItem?.Value.Invariant ?? false) &&
                    (advancedChargeItem?.Metadata?.IsLocked ?? false);
            }
            catch (Exception ex)
            {
                _Logger.Info("Try to get advanced charge state failed: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Re-enables every disabled BIOS alert except the listed ones; nothing disabled returns
        /// true without calling EnableByFriendlyNames. Example: disabled ["A", "B", "C"] with
        /// exceptions ["B"] enables ["A", "C"]. Any exception gives false.
        /// </summary>
        public bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames = null)
        {
            try
            {
                var biosDisabledAlerts = _Toast.GetAllDisabledFriendlyNameByContractName(Names.IBiosAlert);
                if (biosDisabledAlerts == null || biosDisabledAlerts.Count == 0)
                {
                    return true;
                }

                if (exceptionFriendlyNames != null)
                {
                    // When every disabled alert is excluded, an empty list is still passed on and
                    // its result returned.
                    biosDisabledAlerts = biosDisabledAlerts.Where(alert => !exceptionFriendlyNames.Contains(alert)).ToList();
                }

                return _Toast.EnableByFriendlyNames(biosDisabledAlerts);
            }
            catch (Exception ex)
            {
                _Logger.Error("Try to RestoreBIOSAlerts failed: ", ex);
            }

            return false;
        }

        public bool HideBIOSAlert(string friendlyName)
        {
            try
            {
                // Disables the alert under the BIOS alert contract name; an exception, including a
                // missing toast service, gives false.
                return _Toast.DisableByFriendlyName(friendlyName, Names.IBiosAlert);
            }
            catch (Exception ex)
            {
                _Logger.Error("Try to RestoreBIOSAlerts for " + friendlyName + " failed: ", ex);
            }

            return false;
        }

        public List<string> GetAllDisabledBIOSAlerts()
        {
            try
            {
                // The service's result is returned as is, so it may be null; RestoreBIOSAlerts
                // treats null the same as an empty list. Exceptions give a new empty list.
                return _Toast.GetAllDisabledFriendlyNameByContractName(Names.IBiosAlert);
            }
            catch (Exception ex)
            {
                _Logger.Error("Try to GetAllDisabledBIOSAlerts failed: ", ex);
            }

            return new List<string>();
        }
    }
}
