// Stands in for the CsWin32-generated Windows.Win32 API: the kernel32 processor-topology query (real P/Invoke).
using System.Runtime.InteropServices;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetLogicalProcessorInformationEx(int relationshipType, nint buffer, ref uint returnedLength);
    }
}
