using System;
using System.Runtime.InteropServices;

namespace Torritix.UUE.CoreInterfaces.Telemetry
{
    /// <summary>
    /// structure derived from declaration of
    /// typedef struct _SYSTEMTIME {
    ///  U2 wYear;
    ///  U2 wMonth;
    ///  U2 wDayOfWeek;
    ///  U2 wDay;
    ///  U2 wHour;
    ///  U2 wMinute;
    ///  U2 wSecond;
    ///  U2 wMilliseconds;
    /// } SYSTEMTIME, *PSYSTEMTIME;
    /// </summary>
    public struct SYSTEMTIME
    {
        /// <summary>
        /// Each field is a signed short marshalled as an unsigned 16-bit value, matching the
        /// 16-byte native layout; stored values above 32767 read back negative in managed code.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public short Year;
        [MarshalAs(UnmanagedType.U2)]
        public short Month;
        [MarshalAs(UnmanagedType.U2)]
        public short DayOfWeek;
        [MarshalAs(UnmanagedType.U2)]
        public short Day;
        [MarshalAs(UnmanagedType.U2)]
        public short Hour;
        [MarshalAs(UnmanagedType.U2)]
        public short Minute;
        [MarshalAs(UnmanagedType.U2)]
        public short Second;
        [MarshalAs(UnmanagedType.U2)]
        public short Milliseconds;
    }
}
