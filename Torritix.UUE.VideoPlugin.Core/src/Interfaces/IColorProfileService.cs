/*
 * Declares the contract for a service that lists connected displays, tracks the selected display
 * and its colour mode, and reads or changes modes, features and VCP values. Per-display state is
 * keyed by display index, both in Modes and in DisplayIndex_CurrentMode. Callers learn of display,
 * HDR, progress and brightness changes through settable callback properties.
 */
namespace Torritix.UUE.VideoPlugin.Core.Interfaces;

using Torritix.UUE.VideoPlugin.Core.Models;

public interface IColorProfileService : IDisposable
{
    ConnectedDisplay CurrentSelectedDisplay { get; set; }

    int TotalDisplayCount { get; }

    IEnumerable<ConnectedDisplay> GetConnectedDisplayNamesList();

    bool CheckIfInternalPanel(int displayIndex);

    /// <summary>
    /// Gets Dictionary of the modes. Key is monitorIndex, value is the list of modes available.
    /// </summary>
    IDictionary<int, IList<ColorProfileMode>> Modes { get; }

    bool IsInternalPanel { get; set; }

    bool IsAdvanceMode { get; }

    ColorProfileMode CurrentMode { get; set; }

    bool IsModeOn { get; }

    ColorProfileMode SetModeOFF();

    Task<bool> GetColorModesAsync(bool registerEvent = true);

    IEnumerable<ColorProfileFeature> ResetMode();

    ColorProfileMode ResetAllModes();

    IEnumerable<ColorProfileFeature> GetFeaturesByMode(int displayIndex);

    /// <summary>
    /// Takes no display index, unlike the ColorProfileWin32 VCP calls.
    /// </summary>
    void SaveVCPValue(ColorProfileWin32.VCP vcp, int value);

    ColorProfileMode SetColorMode(int mode, bool fetchModeFeatures = true);

    bool IsPlatformSupported();

    Task<bool> IsColorProfileSupported();

    void GetStoredDefaultMode();

    ColorAndDisplayProfile ColorAndDisplayProfile { get; set; }

    ColorAndDisplayProfile LoadColorAndDisplayProfile();

    /// <summary>
    /// Keyed by display index, like Modes, but holding only one mode per display.
    /// </summary>
    Dictionary<int, ColorProfileMode> DisplayIndex_CurrentMode { get; set; }

    void DetectHDRDisplay();

    bool IsHDRON(int displayIndex);

    bool IsUP3221Q_Display();

    ColorProfileMode GetCurrentMode(bool retrieveFeatures = true);

    void SyncOSBrightnessWithApp();

    ColorProfileWin32.EXTERNALPANELMODE GetDefaultModeForExternalDisplay();

    void SelectDisplay(int displayIndex);

    void LoadDisplayList();

    /// <summary>
    /// Each callback property holds one delegate; assigning a new one replaces the previous one
    /// rather than adding to it.
    /// </summary>
    Action UpdateDisplaysCallBack { get; set; }

    Action<ColorPluginHDRStickyBanner> UpdateHdrAlertCallBack { get; set; }

    Action<bool> ProgressBarCallBack { get; set; }

    Action WindowsBrightnessChanged { get; set; }

    Action ReEnumerateCallBack { get; set; }

    void ReEnumerate();
}
