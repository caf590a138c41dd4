using System;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    /// <summary>
    /// Quarter hours of a <see cref="TimeSetting"/>.
    /// </summary>
    public enum MinutesEnum : byte
    {
        Zero = 0,
        Fifteen,
        Thirty,
        FortyFive,
    }

    /// <summary>
    /// A time of day in quarter hours, as the BIOS keeps it in one byte: the hours in the low five bits, the quarter
    /// above them.
    /// </summary>
    public class TimeSetting
    {
        public TimeSetting()
        {
        }

        public TimeSetting(byte value)
        {
            FromByte(value);
        }

        public TimeSetting(int hours, MinutesEnum minutes)
        {
            Hours = hours;
            Minutes = minutes;
        }

        public int Hours { get; set; }

        public MinutesEnum Minutes { get; set; }

        public void FromByte(byte value)
        {
            Hours = value & 0x1F;
            Minutes = (MinutesEnum)((value >> 5) & 0x3);
        }

        public byte ToByte() => (byte)((Hours & 0x1F) | ((byte)Minutes << 5));

        public override string ToString() => $"{Hours:D2}:{(int)Minutes * 15:D2}";
    }

    /// <summary>
    /// The peak shift times of one weekday: battery-only from start to end, charging again from the charge time.
    /// </summary>
    public class PeakShiftDailySettings
    {
        public PeakShiftDailySettings(DayOfWeek dayOfWeek)
        {
            DayOfWeek = dayOfWeek;
        }

        public DayOfWeek DayOfWeek { get; }

        public TimeSetting StartTime { get; set; } = new TimeSetting();

        public TimeSetting EndTime { get; set; } = new TimeSetting();

        public TimeSetting ChargeTime { get; set; } = new TimeSetting();

        public override string ToString() => $"{DayOfWeek}: {StartTime}-{EndTime}, charge {ChargeTime}";
    }
}
