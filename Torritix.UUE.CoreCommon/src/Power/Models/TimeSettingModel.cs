/*
 * Wraps a contract TimeSetting, built from an existing one, a default, a byte, or hours with
 * minutes. Hours pass straight through. Minutes converts between MinutesEnumModel and MinutesEnum
 * by member name in both directions, so a name missing from either enum makes Enum.Parse throw.
 * FromByte changes the wrapped setting in place, and ToByte reads it back.
 */
using System;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;

namespace Torritix.UUE.CoreCommon.Power.Models;

public class TimeSettingModel
{
    internal TimeSetting TimeSetting { get; }

    internal TimeSettingModel(TimeSetting timeSetting)
    {
        if (timeSetting == null)
        {
            throw new ArgumentNullException(nameof(timeSetting));
        }

        TimeSetting = timeSetting;
    }

    public TimeSettingModel()
    {
        TimeSetting = new TimeSetting();
    }

    public TimeSettingModel(byte value) : this(new TimeSetting(value))
    {
    }

    public TimeSettingModel(int hours, MinutesEnumModel minutes) : this(new TimeSetting(hours, Enum.Parse<MinutesEnum>(minutes.ToString())))
    {
    }

    public int Hours { get => TimeSetting.Hours; set => TimeSetting.Hours = value; }

    public MinutesEnumModel Minutes { get => Enum.Parse<MinutesEnumModel>(TimeSetting.Minutes.ToString()); set => TimeSetting.Minutes = Enum.Parse<MinutesEnum>(value.ToString()); }

    public void FromByte(byte value)
    {
        TimeSetting.FromByte(value);
    }

    public byte ToByte()
    {
        return TimeSetting.ToByte();
    }

    public override string ToString()
    {
        return TimeSetting.ToString();
    }
}
