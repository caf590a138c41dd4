namespace Torritix.UUE.VideoPlugin.Core.Interfaces;

using System.Collections.ObjectModel;
using Torritix.UUE.VideoPlugin.Core.Models;

/// <summary>
/// Interface detailing the application color functionality USDieplay requires to implement the function.
/// </summary>
public interface IApplicationColorService : IDisposable
{
    /// <summary>
    /// Gets or sets a value indicating whether this application color mode is enabled.
    /// </summary>
    bool IsApplicationColorEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether colour profiles are switched on as a whole, separate
    /// from per-application colour.
    /// </summary>
    bool IsColorProfileEnabled { get; set; }

    ColorAndDisplayProfile ColorDisplayProfile { get; set; }

    void AddDefaultApp();

    void Refresh();

    /// <summary>
    /// Adds a profile for the given executable; when mode is null the implementation picks the
    /// mode.
    /// </summary>
    AppProfile AddNewApp(string fileName, string displayName, ColorProfileMode mode = null);

    void RemoveAppProfile(string appId);

    void UpdateAppProfile(string appId, ColorProfileMode mode);

    IList<ColorProfileMode> GetAvailableModes();

    void UpdateCurrentModeInColorProfile();

    void UpdateProfile(ColorProfileMode mode);

    void StartBackgroundService();

    ConnectedDisplay CurrentDisplay { get; }

    /// <summary>
    /// When true, changes to the stored profile file are not reloaded.
    /// </summary>
    bool IgnoreJsonUpdate { get; set; }

    EventHandler RefreshCallback { get; set; }

    EventHandler RemoveApplicationCallback { get; set; }

    EventHandler ColorProfileOnOffCallBack { get; set; }

    EventHandler ApplicationColorApplied { get; set; }

    ColorProfileMode GetAppDefaultMode(string appDispalyName, bool isInternalPanel);

    /// <summary>
    /// Chooses a mode for the application from the given list, taking the display model and HDR
    /// state into account, because the allowed modes differ when HDR is on or off.
    /// </summary>
    ColorProfileMode GetModeForApplication(AppProfile app, ObservableCollection<ColorProfileMode> modes, bool isUP3221, bool isHDROn);
}
