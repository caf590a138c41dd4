/*
 * Acts as the home page plugin. It supplies the page type and header text, and it passes hosted
 * content to the shared view model singleton that the page also binds to. It also keeps tiles in
 * ordered collections, one per region. Every tile call goes through GetRegionPanel, which creates
 * a region's collection the first time that region is asked for and treats a null region as
 * Guid.Empty. These collections live only in this instance. The activation flag only controls
 * logging on the first OnActivated call.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using BELVEDOR.ThickClient.HomepagePlugin.Models;
using BELVEDOR.ThickClient.HomepagePlugin.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;
using BELVEDOR.Resources;
using BELVEDOR.ThickClient.Interfaces;

namespace BELVEDOR.ThickClient.HomepagePlugin
{
    using Torritix.Client.Framework.UX.WPF;
    using Microsoft;
    using Category = Torritix.Client.Framework.Common.Category;

    [Plugin(
        "{8fcd239d-d951-4061-9625-2144e2ee0f76}",
        "SytaNixHomePagePlugin",
        Version = "1.0",
        Category = Category.SystemPerformance)]
    [Descriptor(Description = "SytaNix HomePage Plugin")]
    [Publisher(Name = "SytaNix Applications", Support = "Contact DCF Team")]
    public class BelvedorHomePagePlugin : IThickClientHomePagePlugin 
    {
        /// <summary>
        /// Stores HomePage content through BelvedorHomePageViewModelInstance
        /// </summary>
        public IBelvedorHomePageViewModel BelvedorHomePageViewModelInstance { get; set; }

        /// <summary>
        /// Gets a value indicating whether hometiles exist on the homepage.
        /// </summary>
        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        public bool HasTiles => GetTileCount() > 0;

        /// <summary>
        /// True until the first OnActivated call; after that, later activations return early
        /// without logging.
        /// </summary>
        private bool _firstTimeActivated = true;

        private readonly ILog _log;

        public BelvedorHomePagePlugin(IConsole console)
        {
            _log = console.CreateLog("HPP");
            // Uses the same singleton the page sets as its DataContext, so content assigned here
            // appears on the page.
            BelvedorHomePageViewModelInstance = BelvedorHomePageViewModel.Instance;
            // Either null-conditional lookup can leave productName null; string.Format then puts
            // an empty string into the placeholder.
            var productName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName");
            HeaderText = string.Format(Resources.Resources.SYTANIX_APP_THICKCLIENT_HEADER, productName);
        }

        public string HeaderText
        {
            get; set;
        }

        public Type PageType => typeof(BelvedorHomePage);

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        public void AddTileToHomePage(TileModel tileModel, int position, Guid? region = null)
        {
            _log.Info("AddTileToHomePage");
            region ??= Guid.Empty;
            var panel = GetRegionPanel(region);

            int index;
            // Stops at the first tile with a greater Position, so a tile with an equal position
            // goes after existing ones. For positions 1, 3, 5 and a new 3, the loop stops at index
            // 2, giving 1, 3, 3, 5. If no tile is greater, index equals Count and the tile is
            // appended.
            for (index = 0; index < panel.Count; index++)
            {
                if (panel[index].Position > position)
                {
                    break;
                }
            }

            panel.Insert(index, new TilePositionModel(position, tileModel, region));
        }

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        public TileModel FindTileOnHomePage(string titleText, Guid? region = null)
        {
            region ??= Guid.Empty;
            // Returns the first tile whose TitleText matches. Entries with a null TileModel are
            // skipped by the null-conditional, and no match gives null. Like every lookup here,
            // this creates an empty panel for a region not seen before.
            return GetRegionPanel(region).FirstOrDefault(x => x.TileModel?.TitleText == titleText)?.TileModel;
        }

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        public TileModel FindTileOnHomePageAtPosition(int position, Guid? region = null)
        {
            region ??= Guid.Empty;
            // Scans in list order and returns the first tile at exactly this position, or null if
            // there is none.
            foreach (var tile in GetRegionPanel(region))
            {
                if (tile.Position == position)
                {
                    return tile.TileModel;
                }
            }

            return null;
        }

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        public void RemoveTileFromHomePage(TileModel tileModel, Guid? region = null)
        {
            _log.Info("RemoveTileFromHomePage");
            region ??= Guid.Empty;
            var panel = GetRegionPanel(region);
            // Matches with the == operator on TileModel and removes only the first matching entry;
            // a tile that is not present is ignored.
            var toRemove = panel.FirstOrDefault(x => x.TileModel == tileModel);
            if (toRemove != null)
            {
                panel.Remove(toRemove);
            }
        }

        public Task<bool> AddContentAsync(FrameworkElement content)
        {
            // A null content throws here, before the view model is changed.
            Requires.NotNull(content, "content");
            
            BelvedorHomePageViewModelInstance.HomePageContent = content;
            // Completes synchronously and always reports success.
            return Task.FromResult(true);
        }

        public void OnActivated()
        {
            if (!_firstTimeActivated)
            {
                return;
            }

            _log.Info("First time home page activated, Publishing FirstTimeHomePageActivated event");
            _firstTimeActivated = false;
        }

        public void OnDeactivated()
        {
        }

        public void OnShown()
        {
        }

        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        private ObservableCollection<TilePositionModel> GetRegionPanel(Guid? guid)
        {
            // One collection per region, kept for the life of the plugin.
            var region = guid ?? Guid.Empty;
            if (!_regionPanels.TryGetValue(region, out var panel))
            {
                panel = new ObservableCollection<TilePositionModel>();
                _regionPanels[region] = panel;
            }

            return panel;
        }

        private readonly Dictionary<Guid, ObservableCollection<TilePositionModel>> _regionPanels = new();

        /// <summary>
        /// Counts only the default region and the recommendations region, so tiles in any other
        /// region do not affect HasTiles. Calling this creates both panels if they do not exist
        /// yet.
        /// </summary>
        [Obsolete("This class is deprecated and will be removed in a future release. Please use IBasicTilePlugin")]
        private int GetTileCount() => GetRegionPanel(Guid.Empty).Count + GetRegionPanel(Constants.HomePageRecommendationsRegionId).Count;
    }
}
