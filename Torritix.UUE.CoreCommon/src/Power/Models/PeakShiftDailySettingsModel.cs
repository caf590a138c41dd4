/*
 * Wraps one contract PeakShiftDailySettings for a single weekday, either passed in by internal
 * code or created fresh for a given day. The time properties wrap the contract's TimeSetting
 * values in a new TimeSettingModel on each read, and on write they store the given model's inner
 * TimeSetting.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.UUE.CoreCommon.Power.Models;

public class PeakShiftDailySettingsModel
{
    internal PeakShiftDailySettings PeakShiftDailySettings { get; private set; }

    /// <summary>
    /// Throws ArgumentNullException on null, so every instance holds a contract object.
    /// </summary>
    internal PeakShiftDailySettingsModel(PeakShiftDailySettings peakShiftDailySettings)
    {
        PeakShiftDailySettings = peakShiftDailySettings ?? throw new ArgumentNullException(nameof(peakShiftDailySettings));
    }

    public PeakShiftDailySettingsModel(DayOfWeek day)
    {
        PeakShiftDailySettings = new PeakShiftDailySettings(day);
    }

    public DayOfWeek DayOfWeek => PeakShiftDailySettings.DayOfWeek;

    public TimeSettingModel StartTime { get => new TimeSettingModel(PeakShiftDailySettings.StartTime); set => PeakShiftDailySettings.StartTime = value.TimeSetting; }

    public TimeSettingModel EndTime { get => new TimeSettingModel(PeakShiftDailySettings.EndTime); set => PeakShiftDailySettings.EndTime = value.TimeSetting; }

    public TimeSettingModel ChargeTime { get => new TimeSettingModel(PeakShiftDailySettings.ChargeTime); set => PeakShiftDailySettings.ChargeTime = value.TimeSetting; }

    public override string ToString()
    {
        return PeakShiftDailySettings.ToString();
    }
}
