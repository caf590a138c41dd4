namespace Torritix.TechHub.Commodity.Test;

/// <summary>A switch state as the audio commodity reports it.</summary>
public enum OnOff
{
    Off,
    On
}

/// <summary>Raised with the new volume.</summary>
public class VolumeChangedArgs(int volume) : EventArgs
{
    public int Volume { get; } = volume;
}

/// <summary>Raised with the new muted state.</summary>
public class MutedChangedArgs(bool muted) : EventArgs
{
    public bool Muted { get; } = muted;
}

/// <summary>The audio commodity: the properties and events an audio item offers its clients.</summary>
[CommodityInterface("{5c0e2f7a-8b31-4d9e-a6f4-1e7b3c9d2a85}")]
public interface IAudioCommodity : ICommodity
{
    int Volume { get; set; }

    bool Muted { get; set; }

    OnOff NoiseSuppressionTransmitEnabled { get; set; }

    TimeSpan TestTimeSpan { get; set; }

    TimeSpan? TestTimeSpanNull { get; set; }

    string AudioName { get; set; }

    event EventHandler<VolumeChangedArgs> VolumeChanged;

    event EventHandler<MutedChangedArgs> MutedChanged;
}
