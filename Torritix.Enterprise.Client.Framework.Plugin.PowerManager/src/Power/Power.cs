using System;
using System.Runtime.InteropServices;
using Torritix.Enterprise.Client.Framework.Contract;

namespace Torritix.Enterprise.Client.Framework.Plugin.PowerManager.Power
{
    /// <summary>
    /// The Windows names, values and power scheme calls the PowerManager settings work on.
    /// </summary>
    public static class Power
    {
        public static class WindowsDefns
        {
            public const string LocationKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location";
            public const string LocationName = "Value";

            public static readonly Guid SubEnergySaver = new Guid("de830923-a562-41af-a086-e3a2c6bad2da");
            public static readonly Guid EnergySaverBatteryThreshold = new Guid("e69653ca-cf7f-4f05-aa73-cb833fa90ad4");
            public static readonly Guid SubMultimedia = new Guid("9596fb26-9850-41fd-ac3e-f7c3c00afd4b");
            public static readonly Guid PlayingVideo = new Guid("34c7b99f-9a6d-4b3c-8dc7-b6693b78cef4");
            public static readonly Guid VideoPlaybackQualityBias = new Guid("10778347-1370-4ee0-8bbd-33bdacaade49");
            public static readonly Guid SubIntelGraphics = new Guid("44f3beca-a7c0-460e-9df2-bb8b99e0cba6");
            public static readonly Guid IntelGfxPowerPlan = new Guid("3619c3f2-afb2-4afc-b0e9-e7fef372de36");
            public static readonly Guid SubAMDPowerPlay = new Guid("f693fb01-e858-4f00-b20f-f30e12ac06d6");
            public static readonly Guid AMDPowerPlayPowerPlan = new Guid("191f65b5-d45c-4a4f-8aae-1ab8bfd980e6");
        }

        public enum PlayingVideo
        {
            Unknown = -1,
            OptimizeVideoQuality = 0,
            Balanced = 1,
            OptimizePowerSavings = 2
        }

        public enum VideoPlaybackQuality
        {
            Unknown = -1,
            PowerSavingBias = 0,
            PerformanceBias = 1
        }

        // The names the battery extender's personas write (OptimizeBattery, OptimizePerformance).
        public enum IntelGfxPowerPlan
        {
            Unknown = -1,
            OptimizeBattery = 0,
            Balanced = 1,
            OptimizePerformance = 2
        }

        public enum AMDPowerPlayPowerPlan
        {
            Unknown = -1,
            OptimizeBattery = 0,
            Balanced = 1,
            OptimizePerformance = 2
        }

        /// <summary>
        /// The active power scheme, by its GUID.
        /// </summary>
        public static class PowerPlan
        {
            public static string GetCurrentPowerPlan() => GetActiveScheme().ToString();

            public static Result SetCurrentPowerPlan(string powerPlan)
            {
                Guid scheme = Guid.Parse(powerPlan);
                return PowerSetActiveScheme(IntPtr.Zero, ref scheme) == 0 ? new SuccessResult() : new FailResult(FailCode.UnknownError);
            }
        }

        /// <summary>
        /// The AC value of a setting of the active scheme; null when it can't be read.
        /// </summary>
        internal static uint? ReadValue(Guid subgroup, Guid setting)
        {
            Guid scheme = GetActiveScheme();
            return PowerReadACValueIndex(IntPtr.Zero, ref scheme, ref subgroup, ref setting, out uint value) == 0 ? value : null;
        }

        /// <summary>
        /// Writes the AC and DC values of a setting of the active scheme and applies the scheme.
        /// </summary>
        internal static void WriteValue(Guid subgroup, Guid setting, uint value)
        {
            Guid scheme = GetActiveScheme();
            if (PowerWriteACValueIndex(IntPtr.Zero, ref scheme, ref subgroup, ref setting, value) != 0
                || PowerWriteDCValueIndex(IntPtr.Zero, ref scheme, ref subgroup, ref setting, value) != 0
                || PowerSetActiveScheme(IntPtr.Zero, ref scheme) != 0)
            {
                throw new InvalidOperationException($"Power setting {setting} was not written");
            }
        }

        private static Guid GetActiveScheme()
        {
            if (PowerGetActiveScheme(IntPtr.Zero, out IntPtr schemePointer) != 0)
            {
                throw new InvalidOperationException("No active power scheme");
            }

            try
            {
                return Marshal.PtrToStructure<Guid>(schemePointer);
            }
            finally
            {
                LocalFree(schemePointer);
            }
        }

        [DllImport("powrprof.dll")]
        private static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, out IntPtr activePolicyGuid);

        [DllImport("powrprof.dll")]
        private static extern uint PowerSetActiveScheme(IntPtr userRootPowerKey, ref Guid schemeGuid);

        [DllImport("powrprof.dll")]
        private static extern uint PowerReadACValueIndex(IntPtr rootPowerKey, ref Guid schemeGuid, ref Guid subGroupOfPowerSettingsGuid, ref Guid powerSettingGuid, out uint acValueIndex);

        [DllImport("powrprof.dll")]
        private static extern uint PowerWriteACValueIndex(IntPtr rootPowerKey, ref Guid schemeGuid, ref Guid subGroupOfPowerSettingsGuid, ref Guid powerSettingGuid, uint acValueIndex);

        [DllImport("powrprof.dll")]
        private static extern uint PowerWriteDCValueIndex(IntPtr rootPowerKey, ref Guid schemeGuid, ref Guid subGroupOfPowerSettingsGuid, ref Guid powerSettingGuid, uint dcValueIndex);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr memory);
    }
}
