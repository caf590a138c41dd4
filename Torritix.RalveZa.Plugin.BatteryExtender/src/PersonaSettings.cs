/*
 * Applies a persona's power profile: SetPersonaSettings dispatches on Persona to a setter, and
 * every setter writes settings through an ISetPersonaState, here a SetPersonaState.
 * CorridorWarrior and MarathonUser share one profile of power-savings EPP, power-saving video
 * values and battery-optimized graphics plans, and the first of them to run tries a one-time toast
 * guarded by PersistentSettings.notifiedUserOfPowerChange. The desktop and high-performance
 * profiles keep an EPP already at BestPerformance. Only EPP and the two video writes decide the
 * returned result; graphics-plan failures are just logged.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using ConfigPolicy = LorveVan.ConfigPolicy;
using System;

namespace RalveZa.Plugin.BatteryExtender
{
    public class PersonaSettings : IPersonaSettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PersonaSettings));
        /// <summary>
        /// Assigned only in the constructor; every read and write of power settings in this class
        /// goes through it.
        /// </summary>
        private ISetPersonaState _setPersonaState;
        /// <summary>
        /// These three strings are the toast's name, contract and description arguments to
        /// GenericActionCenterTemplate in PromptUserOfChange.
        /// </summary>
        private string friendlyName = "BatteryExtenderChangeNotice";
        private string contract = "IBatteryExtender";
        private string toastDescription = "Toast_BatteryExtender_CorridorMarathon_Description";

        public PersonaSettings()
        {
            _setPersonaState = new SetPersonaState();
        }

        /// <summary>
        /// Returns false for None or when any setter throws; otherwise the setter's own result.
        /// GetEPP has no exception handling of its own, so this catch is what turns a failed EPP
        /// read into false.
        /// </summary>
        public bool SetPersonaSettings(Persona persona)
        {
            bool result = true;
            try
            {
                switch (persona)
                {
                    case Persona.None:
                        result = false;
                        break;
                    case Persona.DesktopReplacement:
                        result = this.SetDesktopReplacement();
                        break;
                    case Persona.CorridorWarrior:
                        result = this.SetCorridorWarrior();
                        break;
                    case Persona.HighPerformanceUser:
                        result = this.SetHighPerformanceUser();
                        break;
                    case Persona.MarathonUser:
                        result = this.SetMarathonUser();
                        break;
                    // Reached only by values outside the declared members, e.g. (Persona)7, which
                    // get the desktop profile.
                    default:
                        result = this.SetDesktopReplacement();
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("PersonaSettings: Exception in setting persona", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Touches only EPP. A current BestPerformance is kept and counts as success; any other
        /// mode, e.g. PowerSavings, is replaced by BalancePower and the result is that write's
        /// success.
        /// </summary>
        public bool SetDesktopReplacement()
        {
            // is BP set, do not set. else set to BO

            var eppState = _setPersonaState.GetEPP();
            if (eppState == EffectivePowerMode.BestPerformance)
            {
                _Logger.Info("PersonaSettings:EPP set to BestPerformance - Not setting EPP for Desktop Replacement user.");
                return true;
            }

            return _setPersonaState.SetEPP(EffectivePowerMode.BalancePower);
        }

        public bool SetCorridorWarrior() //EPP PS, VPP PSB, PVS PS,gfx
        {
            bool result = true;

            // The flag is set even when PromptUserOfChange returns early (headless, locked) or its
            // toast fails, so the notice is attempted once, not retried.
            if (!PersistentSettings.notifiedUserOfPowerChange)
            {
                PromptUserOfChange();
                PersistentSettings.notifiedUserOfPowerChange = true;
            }
            
            // Each step runs whatever the earlier ones returned, so one failed write does not skip
            // the rest; result turns false if any of these three fails.
            if (!_setPersonaState.SetEPP(EffectivePowerMode.PowerSavings))
            {
                result = false;
            }

            // saveOldState true makes SetStateCommon store the value read just before this write
            // in PersistentSettings.
            if (!_setPersonaState.SetVideoPlayback("PowerSavingBias", true))
            {
                result = false;
            }

            if (!_setPersonaState.SetPlayingVideo("OptimizePowerSavings", true))
            {
                result = false;
            }

            // Graphics-plan failures, including an unreadable current value, only log and never
            // change result.
            if (!_setPersonaState.SetIntelGfxPowerPlan("OptimizeBattery", true))
            {
                _Logger.Info("PersonaSettings: Unable to set IntelGfx to OptimizeBattery");
            }

            if (!_setPersonaState.SetAMDPowerPlayPowerPlan("OptimizeBattery", true))
            {
                _Logger.Info("PersonaSettings: Unable to set AMD PowerPlay to OptimizeBattery");
            }

            return result;
        }

        /// <summary>
        /// Same profile and steps as SetCorridorWarrior, sharing its notice flag, so whichever of
        /// the two runs first attempts the toast.
        /// </summary>
        public bool SetMarathonUser() // EPP PS, VPP PSB, PVS PS, gfx 
        {
            bool result = true;

            if (!PersistentSettings.notifiedUserOfPowerChange)
            {
                PromptUserOfChange();
                PersistentSettings.notifiedUserOfPowerChange = true;
            }

            if (!_setPersonaState.SetEPP(EffectivePowerMode.PowerSavings))
            {
                result = false;
            }

            if (!_setPersonaState.SetVideoPlayback("PowerSavingBias", true))
            {
                result = false;
            }

            if (!_setPersonaState.SetPlayingVideo("OptimizePowerSavings", true))
            {
                result = false;
            }

            if (!_setPersonaState.SetIntelGfxPowerPlan("OptimizeBattery", true))
            {
                _Logger.Info("PersonaSettings: Unable to set IntelGfx to OptimizeBattery");
            }

            if (!_setPersonaState.SetAMDPowerPlayPowerPlan("OptimizeBattery", true))
            {
                _Logger.Info("PersonaSettings: Unable to set AMD PowerPlay to OptimizeBattery");
            }

            return result;
        }

        /// <summary>
        /// Unlike SetDesktopReplacement, finding BestPerformance does not end the method: it only
        /// skips the EPP write, and the video and graphics steps still run with
        /// performance-oriented values.
        /// </summary>
        public bool SetHighPerformanceUser() // EPP BO or BP, VPP PB, PVS VQ, gfx
        {
            bool result = true;

            var eppState = _setPersonaState.GetEPP();
            if (eppState == EffectivePowerMode.BestPerformance)
            {
                _Logger.Info("PersonaSettings:EPP set to BestPerformance - Not setting EPP for High Performance user.");
            }
            else if (!_setPersonaState.SetEPP(EffectivePowerMode.BalancePower))
            {
                result = false;
            }

            if (!_setPersonaState.SetVideoPlayback("PerformanceBias", true))
            {
                result = false;
            }

            if (!_setPersonaState.SetPlayingVideo("OptimizeVideoQuality", true))
            {
                result = false;
            }

            if (!_setPersonaState.SetIntelGfxPowerPlan("OptimizePerformance", true))
            {
                _Logger.Info("PersonaSettings: Unable to set IntelGfx to OptimizePerformance");
            }

            if (!_setPersonaState.SetAMDPowerPlayPowerPlan("OptimizePerformance", true))
            {
                _Logger.Info("PersonaSettings: Unable to set AMD PowerPlay to OptimizePerformance");
            }

            return result;
        }

        /// <summary>
        /// Prompt User 1st time the power ini become Power saving. One consider device switching from CP to Power mode
        /// </summary>
        private void PromptUserOfChange()
        {
            try
            {
                // A Silent headless policy suppresses the toast; the caller still marks the user
                // as notified afterwards.
                ConfigPolicy.ConfigPolicyValue autoValue = LorveVan.ConfigurationManager.GetConfigPolicy(ConfigPolicy.ConfigPolicyType.HeadlessMode);
                if (autoValue == ConfigPolicy.ConfigPolicyValue.Silent)
                {
                    _Logger.Info("PersonaSettings:In Headless Mode - Not sending Toast notification for BatteryExtenderChangeNotice.");
                    return;
                }

                // A locked State setting suppresses it too; the cast expects GetMetadata to return
                // SettingsMetadata, and any exception from this check lands in the catch below.
                if (((SettingsMetadata)Settings.State.GetMetadata()).IsLocked)
                {
                    _Logger.Info("PersonaSettings:BatteryExtender Plugin locked - Not sending Toast notification for BatteryExtenderChangeNotice.");
                    return;
                }

                var toast = new GenericActionCenterTemplate(friendlyName, contract, toastDescription, "");
                // The button action is passed by enum name, so renaming GoTo_RalveZa
                // changes what the toast handler receives.
                toast.AddButton(@"Toast_GoTo_DO_Button", nameof(BatteryExtenderToastAction.GoTo_RalveZa), ToastButtonType.Normal);


                // The toast service is resolved from the plugin's command router on each prompt.
                var _toast = Plugin<BatteryExtender>.Instance.CommandRouter.Get<IToast>();

                var notification = toast.ToToast();
                // Any result other than OK is logged and abandoned; nothing retries it.
                if (_toast.Add(notification) != ToastAddRemoveResult.OK)
                {
                    _Logger.Error("PersonaSettings:Failed to send Toast notification for BatteryExtenderChangeNotice.");
                    return;
                }
                else
                {
                    _Logger.Info("PersonaSettings:Sent Toast notification for BatteryExtenderChangeNotice.");
                }

            }
            catch (Exception ex)
            {
                // All exceptions stop here, so a toast failure never propagates into the persona
                // setters or changes their result.
                _Logger.Error("PersonaSettings:Failed to send Toast notification for BatteryExtenderChangeNotice.", ex);
            }

        }

    }
}
