namespace Torritix.TechHub.Plugins;
/// <summary>
/// ScreenResolution
/// </summary>
public class ScreenResolution
{
    /// <summary>
    /// BitsPerPel
    /// </summary>
    public uint BitsPerPel { get; set; }

    /// <summary>
    /// HorizontalResolution
    /// </summary>
    public uint HorizontalResolution { get; set; }

    /// <summary>
    /// VerticalResolution
    /// </summary>
    public uint VerticalResolution { get; set; }

    /// <summary>
    /// DisplayFrequency
    /// </summary>
    public uint DisplayFrequency { get; set; }
}
