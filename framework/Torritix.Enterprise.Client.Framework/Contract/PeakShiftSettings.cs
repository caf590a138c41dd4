using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.PowerManagement
{
    /// <summary>
    /// Peak shift: on or off, the battery level below which it yields to AC, and the times of each weekday.
    /// </summary>
    public partial class PeakShift
    {
        public ErrorEnum Error { get; set; }
        public bool Enabled { get; set; }
        public int BatteryThreshold { get; set; }
        public Dictionary<DayOfWeek, PeakShiftDailySettings> DailySettings { get; set; } = new();
    }
}
