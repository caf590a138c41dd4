/*
 * Wraps a contract PeakShift, or holds only an Error when it is built from one. Without a
 * PeakShift, reads return an empty map, false and 0, and writes do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.UUE.CoreCommon.Power.Models;

public class PeakShiftModel
{
    internal PeakShift PeakShift { get; }

    /// <summary>
    /// Each read builds a new dictionary, so adding or removing its keys leaves the contract
    /// unchanged.
    /// </summary>
    public Dictionary<DayOfWeek, PeakShiftDailySettingsModel> DailySettings
    {
        get
        {
            var dailySettings = new Dictionary<DayOfWeek, PeakShiftDailySettingsModel>();
            if (PeakShift != null)
            {
                dailySettings = PeakShift.DailySettings.ToDictionary(pair => pair.Key, pair => new PeakShiftDailySettingsModel(pair.Value));
            }

            return dailySettings;
        }
    }

    public PeakShiftDailySettingsModel this[DayOfWeek day]
    {
        // Builds the whole map for a single lookup and throws KeyNotFoundException for an absent
        // day, which is every day when only an Error is held.
        get => DailySettings[day];
        set { if (PeakShift != null) PeakShift.DailySettings[day] = value.PeakShiftDailySettings; }
    }

    internal PeakShiftModel(PeakShift peakShift)
    {
        PeakShift = peakShift;
    }

    public PeakShiftModel(Error error)
    {
        Error = error;
        Enabled = false;
    }

    public Error Error { get; }

    public bool Enabled { get => PeakShift?.Enabled ?? false; set { if (PeakShift != null) PeakShift.Enabled = value; } }

    public int BatteryThreshold { get => PeakShift?.BatteryThreshold ?? 0; set { if (PeakShift != null) PeakShift.BatteryThreshold = value; } }
}
