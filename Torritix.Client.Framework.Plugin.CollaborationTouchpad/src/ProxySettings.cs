/*
 * Builds the settings that the framework can read and change at run time for the touchpad, each as
 * a ProxySettingsItem pairing a SettingsName with a setter delegate, a getter delegate and
 * SettingsMetadata. The button, chat indication and click mode items forward straight to the
 * ICTPAgentWrapper passed into Create. The brightness items go through the
 * Plugin<CollaborationTouchpad>.Instance singleton instead, and the MultipleZoomCallOSDPopped item
 * reads and writes PersistentSettings. Every item in the array is marked writable, admin-only and
 * not needing a reboot.
 */
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using RalveZa.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent;
using System;
using System.Diagnostics.CodeAnalysis;

using contract = Torritix.Enterprise.Client.Framework.Contract;
using SCTP = Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using SettingsName = Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName;

namespace RalveZa.Plugin.CollaborationTouchpadPlugin
{
    [ExcludeFromCodeCoverage]
    internal sealed class ProxySettings
    {
        public static ProxySettingsItem[] ItemArray { get; }

        /// <summary>
        /// Creates a new array on each call. The delegates capture ctpAgentWrapper, so the returned
        /// items hold that wrapper for as long as they live.
        /// </summary>
        public static ProxySettingsItem[] Create(ICTPAgentWrapper ctpAgentWrapper)
        {
            // Boolean setters pass the incoming object through Convert.ToBoolean, which accepts
            // "True" or "False" in any case but throws FormatException on other strings. Those two
            // strings are the allowed values listed in each boolean metadata. For ButtonMode, true
            // selects CTP_DOUBLE_CLICK and false selects CTP_SINGLE_CLICK, and the getter reports
            // true only when GetClickMode returns CTP_DOUBLE_CLICK. For example, setting "False"
            // picks single click, and the item then reads back as false.
            return new ProxySettingsItem[]
            {
                new ProxySettingsItem(
                    name: new SettingsName("ChatIndication"),
                    new SetProxyValueDelegate(value => ctpAgentWrapper.EnableChatBreathing(Convert.ToBoolean(value))),
                    new GetProxyValueDelegate(() => ctpAgentWrapper.IsChatBreathingEnabled()),
                    new SettingsMetadata(
                        "State of collaboration touchpad chat breathing effect when there is a new chat message", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("MicrophoneButton"),
                    new SetProxyValueDelegate(value => ctpAgentWrapper.EnableSingleButton(
                        SCTP.ButtonID.Microphone, Convert.ToBoolean(value))),
                    new GetProxyValueDelegate(() => ctpAgentWrapper.IsSingleButtonEnabled(
                        SCTP.ButtonID.Microphone)),
                    new SettingsMetadata(
                        "State of collaboration touchpad microphone button", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("ShareButton"),
                    new SetProxyValueDelegate(value => ctpAgentWrapper.EnableSingleButton(
                        SCTP.ButtonID.Screenshare, Convert.ToBoolean(value))),
                    new GetProxyValueDelegate(() => ctpAgentWrapper.IsSingleButtonEnabled(
                        SCTP.ButtonID.Screenshare)),
                    new SettingsMetadata(
                        "State of collaboration touchpad microphone button", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("ChatButton"),
                    new SetProxyValueDelegate(value => ctpAgentWrapper.EnableSingleButton(
                        SCTP.ButtonID.Chat, Convert.ToBoolean(value))),
                    new GetProxyValueDelegate(() => ctpAgentWrapper.IsSingleButtonEnabled(
                        SCTP.ButtonID.Chat)),
                    new SettingsMetadata(
                        "State of collaboration touchpad chat button", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("CameraButton"),
                    new SetProxyValueDelegate(value => ctpAgentWrapper.EnableSingleButton(
                        SCTP.ButtonID.Camera, Convert.ToBoolean(value))),
                    new GetProxyValueDelegate(() => ctpAgentWrapper.IsSingleButtonEnabled(
                        SCTP.ButtonID.Camera)),
                    new SettingsMetadata(
                        "State of collaboration touchpad camera button", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("ButtonMode"),
                    new SetProxyValueDelegate(value => ctpAgentWrapper.SetClickMode(
                        Convert.ToBoolean(value) ? ClickMode.CTP_DOUBLE_CLICK : ClickMode.CTP_SINGLE_CLICK, 500)),
                    new GetProxyValueDelegate(() => ctpAgentWrapper.GetClickMode() == ClickMode.CTP_DOUBLE_CLICK),
                    new SettingsMetadata(
                        "State of collaboration touchpad button mode", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("AutoBrightness"),
                    new SimpleSetProxyValueDelegate(value =>
                    {
                        // This setter uses SimpleSetProxyValueDelegate with a body that returns
                        // nothing, so it produces no SettingsChangeResult of its own, unlike the
                        // BrightnessLevel setter below.
                        Plugin<CollaborationTouchpad>.Instance.SetCTPAutoBrightness(Convert.ToBoolean(value));
                    }),
                    new GetProxyValueDelegate(() => Plugin<CollaborationTouchpad>.Instance.GetCTPAutoBrightness()),
                    new SettingsMetadata(
                        "State of collaboration automatic change brightness", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("BrightnessLevel"),
                    new SetProxyValueDelegate(value =>
                    {
                        // ToString on the incoming object gives the level text; a null value would
                        // throw here before any parsing.
                        string levelString = value.ToString();
                        // Parsing ignores case, so "medium" and "MEDIUM" both give Medium.
                        // Enum.TryParse also accepts numeric text such as "7" even when no named
                        // level has that value, so such input still reaches the plugin.
                        if (Enum.TryParse(levelString, true, out LedBrightnessLevel ledBrightnessLevel))
                        {
                            // The plugin reports its outcome as a bool, which this setter turns
                            // into a settings result instead of throwing.
                            bool success = Plugin<CollaborationTouchpad>.Instance.SetCTPBrightnessLevel(ledBrightnessLevel);
                            if (!success)
                            {
                                // A false return from the plugin becomes a Fail result with
                                // GeneralSettingError and a message the caller can display.
                                return contract.Settings.SettingsChangeResult.Fail(
                                    contract.FailCode.GeneralSettingError,
                                    new DisplayableValue<string>("Failed to set brightness level."));
                            }
                            else
                            {
                                // Success is returned only when both the parse and the plugin call
                                // succeeded.
                                return contract.Settings.SettingsChangeResult.Success();
                            }
                        }
                        else
                        {
                            // Text that is neither a level name nor a number is rejected here
                            // without calling the plugin. It gets the same fail code, but the
                            // message says parsing failed.
                            return contract.Settings.SettingsChangeResult.Fail(
                                contract.FailCode.GeneralSettingError,
                                new DisplayableValue<string>("Failed to set brightness level. Cannot parse level correctly."));
                        }
                    }),
                    new GetProxyValueDelegate(() => Plugin<CollaborationTouchpad>.Instance.GetCTPBrightnessLevel()),
                    new SettingsMetadata(
                        "State of collaboration brightness level", new[] {
                            "Low",
                            "Medium",
                            "High",
                            "Full",
                        }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),

                new ProxySettingsItem(
                    name: new SettingsName("MultipleZoomCallOSDPopped"),
                    new SimpleSetProxyValueDelegate(value =>
                    {
                        // Assigns the converted bool straight to the persisted value, so this item
                        // changes only stored state and no touchpad hardware. The getter casts the
                        // stored value back to bool.
                        PersistentSettings.MultipleZoomCallOSDPopped = Convert.ToBoolean(value);
                    }),
                    new GetProxyValueDelegate(() => (bool)PersistentSettings.MultipleZoomCallOSDPopped),
                    new SettingsMetadata(
                        "Value of MultipleZoomCallOSDPopped in persistent file", new[] {
                            bool.TrueString, bool.FalseString }, isReadOnly: false, requiresAdmin: true, requiresReboot: false)),
            };
        }
    }
}
