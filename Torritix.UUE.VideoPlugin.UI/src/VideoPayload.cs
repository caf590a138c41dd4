namespace Torritix.UUE.VideoPlugin.UI;

/// <summary>
/// The message the plugin sends when the video service applied an application's colour mode; the colour profile
/// page then reads the current mode again.
/// </summary>
public class VideoPayload
{
    public VideoPayload(bool colorModeChanged)
    {
        ColorModeChanged = colorModeChanged;
    }

    public bool ColorModeChanged { get; }
}
