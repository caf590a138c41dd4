using Torritix.UUE.VideoPlugin.Core.Models;

namespace Torritix.UUE.VideoPlugin.Core.Interfaces;

/// <summary>
/// Dolby Vision licence check and mode control for the current display.
/// </summary>
public interface IDolbyVisionService
{
    // Check if Dolby license key is present
    bool IsDolbyLicense();

    // Poll Dolby Status
    Task<bool> IsRunningAsync();

    // Sets the selected Dolby mode by name
    Task<bool> SetSelectedModeAsync(string name);

    // Gets the Dolby Vision data
    Task<DolbyVisionData> GetDataAsync();
}
