using System;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;

namespace BELVEDOR.ThickClient.Interfaces
{
    /// <summary>
    /// A plugin of the thick-client console.
    /// </summary>
    public interface IThickClientPlugin : IConsolePlugin
    {
    }

    /// <summary>
    /// The console's home page: shows one element other plugins hand it, and keeps the older tile list.
    /// </summary>
    public interface IThickClientHomePagePlugin : IThickClientPlugin, IConsolePagePlugin, IConsolePluginSupportsActivations
    {
        Task<bool> AddContentAsync(FrameworkElement content);

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        bool HasTiles { get; }

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        void AddTileToHomePage(TileModel tileModel, int position, Guid? region = null);

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        TileModel FindTileOnHomePage(string titleText, Guid? region = null);

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        TileModel FindTileOnHomePageAtPosition(int position, Guid? region = null);

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        void RemoveTileFromHomePage(TileModel tileModel, Guid? region = null);
    }

    /// <summary>
    /// Ids the home page knows.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The home page's recommendations region (the tiles region is <see cref="Guid.Empty"/>).
        /// </summary>
        public static readonly Guid HomePageRecommendationsRegionId = new Guid("{5F1E0B7A-2C3D-4E8F-9A6B-7C4D3E2F1A0B}");
    }

    /// <summary>
    /// The console's localisation: the host sets <see cref="Instance"/> with the resource manager of the running
    /// language; plugins fall back to their own resources while it is null.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; set; }

        public ResourceManager ResourceManager { get; set; }
    }

    /// <summary>
    /// A plugin that shows a log-collection element on the About page.
    /// </summary>
    public interface IAboutPluginLogCollector
    {
        FrameworkElement AboutPluginLogCollectorUI { get; }

        void OnAboutPluginLogCollectorUnloaded();
    }

    /// <summary>
    /// The console's theme choice (light, dark, system default).
    /// </summary>
    public interface IThickClientTheme
    {
        /// <summary>
        /// The chosen theme; null follows the system's.
        /// </summary>
        ColorThemeType? SelectedTheme { get; set; }
    }

    /// <summary>
    /// The systray the console belongs to.
    /// </summary>
    public interface ISystrayDetails
    {
        /// <summary>
        /// The id the systray's notification preferences are kept under.
        /// </summary>
        Guid SystrayId { get; }
    }
}
