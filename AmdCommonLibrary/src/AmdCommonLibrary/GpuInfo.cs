namespace AmdCommonLibrary;

/// <summary>
/// What one GPU reports: identity set by the library that found it; a live value or range the library cannot read
/// stays null.
/// </summary>
public abstract class GpuInfo
{
    public string Name { get; protected set; }
    public string Manufacturer { get; protected set; }
    /// <summary>"vendor device - subvendor subsystem" where the library reads all four ids.</summary>
    public string DeviceId { get; protected set; }
    /// <summary>The PCI bus number, which identifies the card across libraries.</summary>
    public int? BusNumber { get; protected set; }
    public string PowerUnit { get; protected set; }

    public virtual decimal? MaxFrequency => null;
    public virtual decimal? MinFrequency => null;
    public virtual decimal? Frequency => null;
    public virtual decimal? Voltage => null;
    public virtual int? Temperature => null;
    public virtual int? Utilization => null;
    public virtual int? Power => null;
    public virtual decimal? MemoryFrequency => null;
    public virtual decimal? MinMemoryFrequency => null;
    public virtual int? FanSpeedPercent => null;
    public virtual int? FanSpeedRpm => null;

    public virtual void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
    {
        rpmMin = rpmMax = percentMin = percentMax = 0;
    }
}
