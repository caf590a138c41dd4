/*
 * Builds, once per process in the static constructor, the array of named settings this plugin
 * exposes. Each entry pairs a setter delegate, a getter delegate and metadata that may list the
 * allowed string values. Seven entries are always added. The Intel and AMD graphics power plan
 * entries are added only when their getters report something other than Unknown, and the
 * thermal-mode entry only when at least one supported mode is reported. All delegates share the
 * static wrappers declared here, so this hardware probing runs during type initialization, and an
 * exception there surfaces as a type-initialization failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power;
using Torritix.Enterprise.Client.Framework.Plugin.PowerManager.SMBios;
using Torritix.Enterprise.Client.Framework.Settings;

using static Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power.Power;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager
{
    internal sealed class ProxySettings
    {
        /// <summary>
        /// Case-insensitive match against "Enabled" or "True": "enabled" and "TRUE" give true,
        /// while "Disabled", "1", an empty string and null give false.
        /// </summary>
        static bool StringToBool(string value) => new[] { "Enabled", "True" } .Any(x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Knob settings serve both the charge-mode entry and the thermal-mode entry, including the
        /// startup query for supported thermal modes.
        /// </summary>
        static IKnobSettings _KnobSettings = new KnobSettings();

        /// <summary>
        /// Single shared instances mean every get and set delegate for a setting talks to the same
        /// object for the life of the process.
        /// </summary>
        static readonly LocationAgent _LocationAgent = new LocationAgent();
        static readonly PowerWrapper _Power          = new PowerWrapper();

        static ProxySettings()
        {
            // Enum-backed metadata filters out the Unknown member so it is never advertised as a
            // choice, while the EPP and charge-mode entries use Enum.GetNames and list every name.
            List<ProxySettingsItem> powerManagerItems = new List<ProxySettingsItem>
            {
                new ProxySettingsItem(
                    new SettingsName("Settings.BatterySaver"),
                    value => { _Power.SetState((BatterySaverState)value); },
                    () => { return _Power.GetState(); },
                    new SettingsMetadata(
                        @"Battery Saver state")),

                new ProxySettingsItem(
                    new SettingsName("Settings.PlayingVideo"),
                    value => { _Power.SetPlayingVideo(value); },
                    () => { return _Power.GetPlayingVideo(); },
                    new SettingsMetadata(
                        @"Playing video state",
                        Enum.GetValues(typeof(PlayingVideo)).Cast<PlayingVideo>().Where(playingVideo => playingVideo != PlayingVideo.Unknown).Select(playingVideo => playingVideo.ToString()).ToArray())),

                new ProxySettingsItem(
                    new SettingsName("Settings.VideoPlaybackQuality"),
                    value => { _Power.SetVideoPlaybackQuality(value); },
                    () => { return _Power.GetVideoPlaybackQuality(); },
                    new SettingsMetadata(
                        @"Video playback quality state",
                        Enum.GetValues(typeof(VideoPlaybackQuality)).Cast<VideoPlaybackQuality>().Where(videoPlaybackQuality => videoPlaybackQuality != VideoPlaybackQuality.Unknown).Select(videoPlaybackQuality => videoPlaybackQuality.ToString()).ToArray())),

                new ProxySettingsItem(
                    new SettingsName("Settings.Location"),
                    value => { _LocationAgent.SetState(StringToBool(value.ToString())); },
                    () => { return _LocationAgent.GetState(); },
                    new SettingsMetadata(
                        @"Location access state",
                        new[] { "Enabled", "Disabled" })),

                 new ProxySettingsItem(
                    new SettingsName("Settings.PowerPlan"),
                    value => { return PowerPlan.SetCurrentPowerPlan((string)value);},
                    () => { return PowerPlan.GetCurrentPowerPlan();},
                    new SettingsMetadata(
                        "Get or set power plan")),

                new ProxySettingsItem(
                    new SettingsName("Settings.EPP"),
                    value => { _Power.SetEPP((EffectivePowerMode)value); },
                    () => { return _Power.GetEPP().Result;},
                    new SettingsMetadata(
                        "Get or set EPP",
                         Enum.GetNames(typeof(EffectivePowerMode)))),

                new ProxySettingsItem(
                    new SettingsName("Settings.ChargeMode"),
                    value => { _KnobSettings.SetChargeMode((ChargingModes)value); },
                    () => { return _KnobSettings.GetChargeMode();},
                    new SettingsMetadata(
                        "Get or set charge mode",
                        Enum.GetNames(typeof(ChargingModes))))
            };

            // The probe calls the getter once at startup and compares by ordinal string equality,
            // so a getter that returns exactly "Unknown" hides this setting for the whole process.
            if (!string.Equals(IntelGfxPowerPlan.Unknown.ToString(), _Power.GetIntelGfxPowerPlan()))
            {
                powerManagerItems.Add(
                    new ProxySettingsItem(
                        new SettingsName("Settings.IntelGfxPowerPlan"),
                        value => { _Power.SetIntelGfxPowerPlan(value); },
                        () => { return _Power.GetIntelGfxPowerPlan(); },
                        new SettingsMetadata(
                            @"Intel gfx power plan state",
                            Enum.GetValues(typeof(IntelGfxPowerPlan)).Cast<IntelGfxPowerPlan>().Where(intelGfxPowerPlan => intelGfxPowerPlan != IntelGfxPowerPlan.Unknown).Select(intelGfxPowerPlan => intelGfxPowerPlan.ToString()).ToArray())));
            }

            // The AMD entry follows the same rule: it appears only when the startup read returns a
            // name other than "Unknown".
            if (!string.Equals(AMDPowerPlayPowerPlan.Unknown.ToString(), _Power.GetAMDPowerPlayPowerPlan()))
            {
                powerManagerItems.Add(
                    new ProxySettingsItem(
                        new SettingsName("Settings.AMDPowerPlayPowerPlan"),
                        value => { _Power.SetAMDPowerPlayPowerPlan(value); },
                        () => { return _Power.GetAMDPowerPlayPowerPlan(); },
                        new SettingsMetadata(
                            @"AMD PowerPlay power plan state",
                            Enum.GetValues(typeof(AMDPowerPlayPowerPlan)).Cast<AMDPowerPlayPowerPlan>().Where(amdPowerPlayPowerPlan => amdPowerPlayPowerPlan != AMDPowerPlayPowerPlan.Unknown).Select(amdPowerPlayPowerPlan => amdPowerPlayPowerPlan.ToString()).ToArray())));
            }

            // Supported modes are read once here; the metadata lists exactly these modes in the
            // order returned, and later hardware changes are not reflected.
            List<ThermalMode> supportedThermalModes = _KnobSettings.GetSupportedThermalMode();

            // An empty list means no thermal-mode setting is exposed at all, rather than an entry
            // with no allowed values.
            if (supportedThermalModes.Count > 0)
            {
                powerManagerItems.Add(
                    new ProxySettingsItem(
                        new SettingsName("Settings.USTT"),
                        value => { _KnobSettings.SetThermalMode(value);
                        },
                        () => { return _KnobSettings.GetThermalMode(); },
                        new SettingsMetadata(
                            @"User Selectable Thermal Tables",
                            supportedThermalModes.Select(x => x.ToString()).ToArray())));
            }

            // The final order is the seven fixed entries, then Intel, AMD and thermal entries when
            // their conditions held.
            ItemArray = powerManagerItems.ToArray();
        }

        /// <summary>
        /// The array is assigned only by the static constructor and has no setter.
        /// </summary>
        public static ProxySettingsItem[] ItemArray { get; }
    }
}
