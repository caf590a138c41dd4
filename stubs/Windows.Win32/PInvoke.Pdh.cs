// Stands in for the CsWin32-generated Windows.Win32 API: real pdh.dll declarations of the counter reads and
// object enumeration 002's PdhQuery makes.
using System.Runtime.InteropServices;
using Windows.Win32.System.Performance;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("pdh.dll")]
        public static extern uint PdhGetFormattedCounterValue(nint hCounter, uint dwFormat, out uint lpdwType, out PDH_FMT_COUNTERVALUE pValue);

        [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
        public static extern uint PdhEnumObjectItems(string? szDataSource, string? szMachineName, string szObjectName,
            char[]? mszCounterList, ref uint pcchCounterListLength, char[]? mszInstanceList, ref uint pcchInstanceListLength,
            uint dwDetailLevel, uint dwFlags);

        [DllImport("pdh.dll")]
        public static extern uint PdhRemoveCounter(nint hCounter);
    }
}
