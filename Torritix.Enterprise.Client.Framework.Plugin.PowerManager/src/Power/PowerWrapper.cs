using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;

using static Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power.Power;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power
{
    /// <summary>
    /// The power settings of the active scheme and the power slider, as the settings table reads and writes them.
    /// Getters answer a value's name, "Unknown" when the setting can't be read.
    /// </summary>
    public class PowerWrapper
    {
        /// <summary>
        /// The power slider overlays Windows applies for each effective power mode it can be set to.
        /// </summary>
        private static readonly Dictionary<EffectivePowerMode, Guid> _Overlays = new Dictionary<EffectivePowerMode, Guid>
        {
            { EffectivePowerMode.BetterBattery, new Guid("961cc777-2547-4f9d-8174-7d86181b8a7a") },
            { EffectivePowerMode.Balanced, Guid.Empty },
            { EffectivePowerMode.HighPerformance, new Guid("3af9b8d9-7c97-431d-ad78-34a8bfea439f") },
            { EffectivePowerMode.MaxPerformance, new Guid("ded574b5-45a0-4f42-8737-46345c09c238") },
        };

        /// <summary>
        /// Battery saver: on now (the system power status), enabled, and the charge (percent) that turns it on.
        /// </summary>
        public BatterySaverState GetState()
        {
            uint trigger = ReadValue(WindowsDefns.SubEnergySaver, WindowsDefns.EnergySaverBatteryThreshold) ?? 0;
            return new BatterySaverState
            {
                Active = GetSystemPowerStatus(out SystemPowerStatus status) && status.SystemStatusFlag == 1,
                Enabled = trigger > 0,
                BatteryChargeTrigger = trigger
            };
        }

        /// <summary>
        /// Active turns it on at any charge (100); otherwise it starts at the trigger when enabled, never when not.
        /// </summary>
        public void SetState(BatterySaverState state)
            => WriteValue(WindowsDefns.SubEnergySaver, WindowsDefns.EnergySaverBatteryThreshold, state.Active ? 100u : state.Enabled ? state.BatteryChargeTrigger : 0u);

        public string GetPlayingVideo() => Read<PlayingVideo>(WindowsDefns.SubMultimedia, WindowsDefns.PlayingVideo);

        public void SetPlayingVideo(object value) => Write<PlayingVideo>(WindowsDefns.SubMultimedia, WindowsDefns.PlayingVideo, value);

        public string GetVideoPlaybackQuality() => Read<VideoPlaybackQuality>(WindowsDefns.SubMultimedia, WindowsDefns.VideoPlaybackQualityBias);

        public void SetVideoPlaybackQuality(object value) => Write<VideoPlaybackQuality>(WindowsDefns.SubMultimedia, WindowsDefns.VideoPlaybackQualityBias, value);

        public string GetIntelGfxPowerPlan() => Read<IntelGfxPowerPlan>(WindowsDefns.SubIntelGraphics, WindowsDefns.IntelGfxPowerPlan);

        public void SetIntelGfxPowerPlan(object value) => Write<IntelGfxPowerPlan>(WindowsDefns.SubIntelGraphics, WindowsDefns.IntelGfxPowerPlan, value);

        public string GetAMDPowerPlayPowerPlan() => Read<AMDPowerPlayPowerPlan>(WindowsDefns.SubAMDPowerPlay, WindowsDefns.AMDPowerPlayPowerPlan);

        public void SetAMDPowerPlayPowerPlan(object value) => Write<AMDPowerPlayPowerPlan>(WindowsDefns.SubAMDPowerPlay, WindowsDefns.AMDPowerPlayPowerPlan, value);

        /// <summary>
        /// Windows reports the effective power mode once on registration; the first report is the answer.
        /// </summary>
        public Task<EffectivePowerMode> GetEPP()
        {
            var answer = new TaskCompletionSource<EffectivePowerMode>();
            EffectivePowerModeCallback callback = (mode, context) => answer.TrySetResult(mode);
            if (PowerRegisterForEffectivePowerModeNotifications(1, callback, IntPtr.Zero, out IntPtr registration) != 0)
            {
                answer.TrySetException(new InvalidOperationException("The effective power mode can't be read"));
                return answer.Task;
            }

            return answer.Task.ContinueWith(mode =>
            {
                PowerUnregisterFromEffectivePowerModeNotifications(registration);
                GC.KeepAlive(callback);
                return mode.Result;
            });
        }

        public void SetEPP(EffectivePowerMode mode)
        {
            if (!_Overlays.TryGetValue(mode, out Guid overlay))
            {
                throw new ArgumentException($"The power slider can't be set to {mode}");
            }

            if (PowerSetActiveOverlayScheme(overlay) != 0)
            {
                throw new InvalidOperationException($"The power slider was not set to {mode}");
            }
        }

        private static string Read<T>(Guid subgroup, Guid setting) where T : struct, Enum
        {
            try
            {
                uint? value = ReadValue(subgroup, setting);
                return value.HasValue && Enum.IsDefined(typeof(T), (int)value.Value) ? Enum.GetName(typeof(T), (int)value.Value) : "Unknown";
            }
            catch (Exception)
            {
                return "Unknown";
            }
        }

        private static void Write<T>(Guid subgroup, Guid setting, object value) where T : struct, Enum
            => WriteValue(subgroup, setting, (uint)Convert.ToInt32(Enum.Parse<T>(value.ToString())));

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemPowerStatus
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetSystemPowerStatus(out SystemPowerStatus status);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void EffectivePowerModeCallback(EffectivePowerMode mode, IntPtr context);

        [DllImport("powrprof.dll")]
        private static extern uint PowerRegisterForEffectivePowerModeNotifications(uint version, EffectivePowerModeCallback callback, IntPtr context, out IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        private static extern uint PowerUnregisterFromEffectivePowerModeNotifications(IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        private static extern uint PowerSetActiveOverlayScheme(Guid overlaySchemeGuid);
    }
}
