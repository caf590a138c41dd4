using System.Resources;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// The share localization manager in order to communicate between Systray and plugins
/// Plugins needs to subscribe ResourceManager State update event in order to get proper translations
/// </summary>
public class LocalizationManager
{  
    /// <summary>
    /// Settable static with no initializer; it stays null until the host assigns it, so plugins
    /// must not read it earlier.
    /// </summary>
    public static LocalizationManager Instance { get; set; }

    public ResourceManager ResourceManager { get; set; }
}
