// Stands in for the CsWin32-generated Windows.Win32 API: real P/Invoke declarations (pdh.dll, kernel32.dll)
// in the namespaces CsWin32 generates, for the PDH query and processor-affinity helpers.
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.SystemInformation;

namespace Windows.Win32.Foundation
{
    /// <summary>A Win32 handle.</summary>
    public readonly struct HANDLE
    {
        public readonly nint Value;

        public HANDLE(nint value) => Value = value;
    }
}

namespace Windows.Win32.System.SystemInformation
{
    /// <summary>GROUP_AFFINITY: a processor group and the processors in it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GROUP_AFFINITY
    {
        public nuint Mask;
        public ushort Group;
        public ushort Reserved0;
        public ushort Reserved1;
        public ushort Reserved2;
    }
}

namespace Windows.Win32.System.Performance
{
    /// <summary>PDH_FMT_COUNTERVALUE's status and double value.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PDH_FMT_COUNTERVALUE
    {
        public uint CStatus;
        public double doubleValue;
    }
}

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
        public static extern uint PdhOpenQuery(string? szDataSource, nuint dwUserData, out nint phQuery);

        [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
        public static extern uint PdhAddEnglishCounter(nint hQuery, string szFullCounterPath, nuint dwUserData, out nint phCounter);

        [DllImport("pdh.dll")]
        public static extern uint PdhCollectQueryData(nint hQuery);

        [DllImport("pdh.dll")]
        public static extern uint PdhCloseQuery(nint hQuery);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetThreadGroupAffinity(HANDLE hThread, in GROUP_AFFINITY groupAffinity, out GROUP_AFFINITY previousGroupAffinity);
    }
}
