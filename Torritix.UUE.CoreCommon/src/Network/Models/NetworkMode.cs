namespace Torritix.UUE.CoreCommon.Network.Models;

/// <summary>
/// As a flags enum both modes can be set at once; ICPS | ICM equals 3.
/// </summary>
[Flags]
public enum NetworkMode
{
    None = 0,

    // Multi data transfer 3.0
    ICPS = 0x01,

    // Smart connect 3.0
    ICM = 0x02
}
