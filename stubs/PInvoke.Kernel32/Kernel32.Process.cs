// Stands in for the PInvoke.Kernel32 package: real kernel32.dll declarations of the process and memory calls the
// collectors make (085, 135, 140).
using System.Runtime.InteropServices;
using System.Text;

namespace PInvoke
{
    public static partial class Kernel32
    {
        [System.Flags]
        public enum ProcessAccess : uint
        {
            PROCESS_QUERY_LIMITED_INFORMATION = 0x1000
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern System.IntPtr OpenProcess(ProcessAccess dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern System.IntPtr OpenProcess(uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageNameW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryFullProcessImageName(System.IntPtr hProcess, int flags, StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(System.IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern System.IntPtr LocalFree(System.IntPtr hMem);
    }
}
