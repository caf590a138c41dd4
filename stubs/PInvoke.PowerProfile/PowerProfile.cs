// Stands in for the PInvoke.PowerProfile package (not served): real powrprof.dll declarations of the calls 140 makes.
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static class PowerProfile
    {
        [DllImport("powrprof.dll")]
        public static extern uint PowerGetActiveScheme(System.IntPtr UserRootPowerKey, ref System.IntPtr ActivePolicyGuid);

        [DllImport("powrprof.dll")]
        public static extern uint PowerReadDCValueIndex(System.IntPtr RootPowerKey, System.IntPtr SchemeGuid,
            ref System.Guid SubGroupOfPowerSettingsGuid, ref System.Guid PowerSettingGuid, out uint DcValueIndex);
    }
}
