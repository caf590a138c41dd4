// Stands in for the PInvoke.Kernel32 package: real kernel32.dll P/Invoke declarations of the members the parts call.
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static partial class Kernel32
    {
        public enum ACLineStatus : byte
        {
            Offline = 0,
            Online = 1,
            Unknown = 255
        }

        /// <summary>SYSTEM_POWER_STATUS.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SystemPowerStatus
        {
            public ACLineStatus ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetSystemPowerStatus([In, Out] SystemPowerStatus lpSystemPowerStatus);

        /// <summary>GetModuleHandleW with a module name pointer (IntPtr.Zero: the process's own module).</summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true)]
        public static extern System.IntPtr GetModuleHandleByPtr(System.IntPtr lpModuleName);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
    }
}
