/*
 * Reads and writes single power-manager settings through the ISettings service taken from the
 * plugin's command router on each call. Each setter except SetEPP first reads the current value,
 * optionally copies it into PersistentSettings when saveOldState is true, and writes only when the
 * requested value differs; the four string-valued settings share this flow in SetStateCommon.
 * Failures are logged and reported as false rather than thrown, while GetEPP has no handling and
 * lets exceptions through.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System;

namespace RalveZa.Plugin.BatteryExtender
{
    public class SetPersonaState : ISetPersonaState
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PersonaSettings));

        /// <summary>
        /// Writes without reading first, so the write is issued even when the mode already matches;
        /// returns false on an unsuccessful result or any exception, and keeps no prior value.
        /// </summary>
        public bool SetEPP(EffectivePowerMode EppOverlay)
        {
            ISettings _settings = Plugin<BatteryExtender>.Instance.CommandRouter.Get<ISettings>();
            String method = "SetPersonaState";

            try
            {

                if (!SettingsChangeResultEx.IsSucceeded(_settings.SetValue(new SettingsName("IPowerManager.Settings.EPP"), EppOverlay)))
                {
                    _Logger.Error(string.Format("{0}: Unable to set EPP to: {1}", method, EppOverlay));
                    return false;
                }

            }
            catch (Exception ex)
            {
                _Logger.Error(string.Format("{0} Exception: Unable to set EPP to: {1}", method, EppOverlay));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Unguarded: a failing read or cast throws to the caller, which for PersonaSettings is the
        /// catch in SetPersonaSettings.
        /// </summary>
        public EffectivePowerMode GetEPP()
        {
            return (EffectivePowerMode)Plugin<BatteryExtender>.Instance.CommandRouter.Get<ISettings>().GetValue(new SettingsName("IPowerManager.Settings.EPP"));
        }

        /// <summary>
        /// Compares all three fields against the current state and writes a whole new
        /// BatterySaverState only when any differs. Example: current Active false, trigger 20,
        /// Enabled true against a request of (true, 20, true) differs on Active, so all three are
        /// written; an identical request returns true with no write.
        /// </summary>
        public bool SetBatterSaver(bool active, uint batteryChargeTrigger, bool enabled, bool saveOldState)
        {

            ISettings _settings = Plugin<BatteryExtender>.Instance.CommandRouter.Get<ISettings>();
            BatterySaverState batterySaverState;
            try
            {
                batterySaverState = (BatterySaverState)_settings.GetValue(new SettingsName("IPowerManager.Settings.BatterySaver"));
            }
            catch (Exception ex)
            {
                _Logger.Info("BatteryExtender: Unable to get current state of [IPowerManager.Settings.BatterySaver]");
                return false;
            }

            // Only the charge trigger is kept as the prior value; Active and Enabled are not
            // saved, and the save happens before the write, so it stays even if the write fails.
            if (saveOldState == true)
                PersistentSettings.batterySaverState = batterySaverState.BatteryChargeTrigger;

            if (batterySaverState.Enabled != enabled || batterySaverState.BatteryChargeTrigger != batteryChargeTrigger || batterySaverState.Active != active)
            {
                batterySaverState = new BatterySaverState
                {
                    Active = active,
                    BatteryChargeTrigger = batteryChargeTrigger,
                    Enabled = enabled
                };

                _Logger.Debug(string.Format("{0}: Setting battery saver to: Active= {1}, Enabled={2}, BatteryChargeTrigger= {3}", "SetPersonaState", active, enabled, batteryChargeTrigger));

                try
                {
                    if (!SettingsChangeResultEx.IsSucceeded(_settings.SetValue(new SettingsName("IPowerManager.Settings.BatterySaver"), batterySaverState)))
                    {
                        _Logger.Error(string.Format("{0}: Unable to set battery saver to: Active= {1}, Enabled={2}, BatteryChargeTrigger= {3}", "SetPersonaState", active, enabled, batteryChargeTrigger));
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error(string.Format("{0} Exception: Unable to set battery saver to: Active= {1}, Enabled={2}, BatteryChargeTrigger= {3}", "SetPersonaState", active, enabled, batteryChargeTrigger));
                    return false;
                }


            }

            return true;
        }

        /// <summary>
        /// The requested state is a string matched against "Enabled" while the current value is a
        /// bool: current true with "Enabled" writes nothing; current true with any other string,
        /// e.g. "Disabled", writes that string.
        /// </summary>
        public bool SetLocationState(string locationState, bool saveOldState)
        {
            ISettings _settings = Plugin<BatteryExtender>.Instance.CommandRouter.Get<ISettings>();
            bool currLocationState = false;

            try
            {
                currLocationState = (bool)_settings.GetValue(new SettingsName("IPowerManager.Settings.Location"));
            }
            catch (Exception ex)
            {

                _Logger.Info("BatteryExtender: Unable to get current state of [IPowerManager.Settings.Location]");
                return false;
            }

            // The prior value is saved before any write, so it stays recorded even when the write
            // below fails.
            if (saveOldState == true)
                PersistentSettings.locationState = currLocationState;

            if (currLocationState != (locationState == "Enabled"))
            {
                _Logger.Debug("PersonaSettings: Setting location State: " + locationState);

                try
                {
                    if (!SettingsChangeResultEx.IsSucceeded(_settings.SetValue(new SettingsName("IPowerManager.Settings.Location"), locationState)))
                    {
                        _Logger.Error("SetPersonaState: Unable to set Location Mode to: " + locationState);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error("SetPersonaState Exception: Unable to set Location Mode to: " + locationState);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Same flow as SetLocationState for the Bluetooth setting: only an exact "Enabled" counts
        /// as on, and the string itself is what gets written.
        /// </summary>
        public bool SetBluetoothState(string blueToothState, bool saveOldState)
        {
            ISettings _settings = Plugin<BatteryExtender>.Instance.CommandRouter.Get<ISettings>();
            bool currBlueToothState = false;

            try
            {
                currBlueToothState = (bool)_settings.GetValue(new SettingsName("IPowerManager.Settings.Bluetooth"));
            }
            catch (Exception ex)
            {

                _Logger.Info("BatteryExtender: Unable to get current state of [IPowerManager.Settings.Bluetooth]");
                return false;
            }

            if (saveOldState == true)
                PersistentSettings.blueToothState = (ConfigValue<bool>)currBlueToothState;

            if (currBlueToothState != (blueToothState == "Enabled"))
            {
                _Logger.Debug("PersonaSettings: Setting blue Tooth State: " + blueToothState);

                try
                {
                    if (!SettingsChangeResultEx.IsSucceeded(_settings.SetValue(new SettingsName("IPowerManager.Settings.Bluetooth"), blueToothState)))
                    {
                        _Logger.Error("SetPersonaState: Unable to set Bluetooth Mode to: " + blueToothState);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error("SetPersonaState Exception: Unable to set Bluetooth Mode to: " + blueToothState);
                    return false;
                }

            }

            return true;

        }

        /// <summary>
        /// The four string wrappers differ only in the setting name and the PersistentSettings
        /// property for the prior value; that last argument must equal a property name there
        /// exactly, since SetStateCommon finds it by reflection.
        /// </summary>
        public bool SetVideoPlayback(string videoPlaybackState, bool saveOldState)
        {
            return SetStateCommon(
                "IPowerManager.Settings.VideoPlaybackQuality",
                videoPlaybackState,
                saveOldState,
                "videoPlaybackState");
        }

        public bool SetPlayingVideo(string playingVideoState, bool saveOldState)
        {
            return SetStateCommon(
                "IPowerManager.Settings.PlayingVideo",
                playingVideoState,
                saveOldState,
                "playingVideoState");
        }

        public bool SetIntelGfxPowerPlan(string intelGfxPowerPlanState, bool saveOldState)
        {
            return SetStateCommon(
                "IPowerManager.Settings.IntelGfxPowerPlan",
                intelGfxPowerPlanState,
                saveOldState,
                "intelGfxPowerPlanState");
        }

        public bool SetAMDPowerPlayPowerPlan(string amdPowerPlayPowerPlanState, bool saveOldState)
        {
            return SetStateCommon(
                "IPowerManager.Settings.AMDPowerPlayPowerPlan",
                amdPowerPlayPowerPlanState,
                saveOldState,
                "amdPowerPlayPowerPlanState");
        }

        /// <summary>
        /// Returns false for null or empty newState before any settings access; otherwise reads,
        /// optionally saves, then writes only when the strings differ. Comparison is ordinal and
        /// case-sensitive, so current "PowerSavingBias" with new "PowerSavingBias" returns true
        /// without writing, while "powersavingbias" would trigger a write.
        /// </summary>
        public bool SetStateCommon(SettingsName settingsName, string newState, bool saveOldState, string persistentPropName)
        {
            if (string.IsNullOrEmpty(newState))
            {
                SetPersonaState._Logger.Debug("SetStateCommon Skip for the null/empty values");
                return false;
            }

            ISettings _settings = Plugin<BatteryExtender>.Instance.CommandRouter.Get<ISettings>();
            string currState = string.Empty;

            try
            {
                // A value that is not a string makes this cast throw, which is handled like a
                // failed read.
                currState = (string)_settings.GetValue(settingsName);
            }
            catch (Exception ex)
            {

                _Logger.Info(string.Format("BatteryExtender: Unable to get current state of [{0}]", settingsName));
                return false;
            }

            if (saveOldState == true)
            {
                try
                {
                    // The target is null because the properties are static. An unknown name makes
                    // GetProperty return null, and the resulting exception is caught, so a
                    // misspelled persistentPropName returns false before any write.
                    typeof(PersistentSettings).GetProperty(persistentPropName).SetValue(null, (ConfigValue<string>)currState);
                }
                catch (Exception ex)
                {
                    _Logger.Error("PersonaSettings: Set value " + currState + " to " + persistentPropName + " failed");
                    return false;
                }
            }

            // A null current value differs from any non-empty newState, so it always leads to a
            // write.
            if (currState != newState)
            {
                try
                {
                    if (SettingsChangeResultEx.IsSucceeded(_settings.SetValue(new SettingsName(settingsName), newState)))
                    {
                        _Logger.Info(string.Format("Set {0} to {1} successfully", settingsName, newState));
                    }
                    else
                    {
                        _Logger.Error(string.Format("Unable to set {0} to: {1}", settingsName, newState));
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error(string.Format("Exception: Unable to set {0} to: {1}", settingsName, newState));
                    return false;
                }
            }

            return true;
        }

    }
}
