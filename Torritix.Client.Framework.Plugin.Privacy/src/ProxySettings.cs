/*
 * Builds once, in the static constructor, the proxy settings that Privacy.CreateSettingsHandler
 * exposes, adding each entry only when its PrivacyManager support flag is set, so a device lacking
 * a feature has no such setting. Every getter calls PrivacyManager.GetDeviceState on each read, so
 * reported values follow the current hardware state. Only the SafeScreen setter reaches the
 * hardware; the microphone and camera setters always fail with NotSupported.
 */
namespace RalveZa.Plugin.Privacy
{
    using System;
    using System.Collections.Generic;
    using Torritix.Enterprise.Client.Framework.Contract;
    using Torritix.Enterprise.Client.Framework.Settings;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using System.Linq;

    /// <summary>
    /// Used for managing settings entries
    /// </summary>
    internal sealed class ProxySettings
    {
        /// <summary>
        /// Holds a subset of SafeScreen, MicrophoneStatus and CameraShutter, in that order, fixed
        /// at type initialization.
        /// </summary>
        public static ProxySettingsItem[] ProxySettingsItems { get; }

        static ProxySettings()
        {
            var proxySettings = new List<ProxySettingsItem>();

            if (PrivacyManager.CanSetSafeScreen)
            {
                // The getter returns the privacy screen's IsEnabled, and false when the device
                // state cannot be read and the list is empty.
                proxySettings.Add(new ProxySettingsItem(
                    new SettingsName("SafeScreen"),
                    (value) =>
                    {
                        // The value must parse as a bool (bool.TryParse ignores case, so "true"
                        // works); an unparseable value and a failed BIOS call both come back as
                        // NotSupported.
                        if (bool.TryParse(value.ToString(), out bool state) && PrivacyManager.SetDeviceState(PrivacyType.PrivacyScreen, state))
                        {
                            return SettingsChangeResult.Success(ValueSetState.Immediate);
                        }

                        return SettingsChangeResult.Fail(FailCode.NotSupported);
                    },
                    () => PrivacyManager.GetDeviceState().FirstOrDefault(x => x.Type == PrivacyType.PrivacyScreen)?.IsEnabled ?? false,
                    new SettingsMetadata(
                        friendlyName: "Enable or Disable SafeScreen",
                        possibleValues: new[]
                            {
                                bool.TrueString,
                                bool.FalseString,
                            },
                        invariant: false,
                        refresh: true,
                        readOnly: false)));
            }

            if (PrivacyManager.IsMicrophonePrivacySupported)
            {
                // Exposes the microphone state read-only in practice: the getter returns IsEnabled
                // (false if unreadable) and the setter rejects every value.
                proxySettings.Add(new ProxySettingsItem(
                    new SettingsName("MicrophoneStatus"),
                    (value) =>
                    {
                        return SettingsChangeResult.Fail(FailCode.NotSupported);
                    },
                    () => PrivacyManager.GetDeviceState().FirstOrDefault(x => x.Type == PrivacyType.Microphone)?.IsEnabled ?? false,
                    new SettingsMetadata(
                        friendlyName: "State of Microphone",
                        possibleValues: new[]
                            {
                                bool.TrueString,
                                bool.FalseString,
                            },
                        invariant: true,
                        refresh: true,
                        readOnly: false)));
            }

            if (PrivacyManager.IsCameraPrivacySupported)
            {
                // The getter reports the inverse of the camera's IsEnabled: a current camera flag
                // of 0 gives IsEnabled false and so True here. If the state cannot be read, null
                // == false is false, so the value is False.
                proxySettings.Add(new ProxySettingsItem(
                    new SettingsName("CameraShutter"),
                    (value) =>
                    {
                        return SettingsChangeResult.Fail(FailCode.NotSupported);
                    },
                    () => PrivacyManager.GetDeviceState().FirstOrDefault(x => x.Type == PrivacyType.Camera)?.IsEnabled == false,
                    new SettingsMetadata(
                        friendlyName: "State of Camera shutter",
                        possibleValues: new[]
                            {
                                bool.TrueString,
                                bool.FalseString,
                            },
                        invariant: true,
                        refresh: true,
                        readOnly: false)));
            }

            // Fixing the array here means a later change in hardware support does not add or
            // remove entries until the process restarts.
            ProxySettingsItems = proxySettings.ToArray();
        }
    }
}
