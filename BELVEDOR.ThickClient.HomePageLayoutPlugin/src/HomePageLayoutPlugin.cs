/*
 * Builds a home page layout view with three content slots and fills each slot with content
 * supplied by one of three owner plugins. The constructor creates the view and reads back its view
 * model. OnStartPlugin hands the whole view to the home page plugin. AddContentAsync routes
 * content into a slot by its owner id, and RemoveContentAsync clears the slot for an id; both
 * return false for an id outside the three. WillAcceptContentAsync answers from
 * AcceptedContentIds, which holds those same three ids.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Microsoft;
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BELVEDOR.ThickClient.HomePageLayoutPlugin
{
    /// <summary>
    /// Default layout plugin of thick client
    /// </summary>
    [Plugin(PluginId, HomePageLayoutPlugin.PluginName, Version = HomePageLayoutPlugin.PluginVersion, Category = Category.Plugin)]
    [Descriptor(Description = HomePageLayoutPlugin.PluginDescription)]
    [Publisher(Name = HomePageLayoutPlugin.PublisherCompany, Support = HomePageLayoutPlugin.PublisherSupport)]
    public class HomePageLayoutPlugin : ILayoutCoordinator<ILayoutCoordinatorContent>
    {
        #region Constants

        private const string PluginId = "{26FEFA64-A3E6-456B-9B5B-CBE248703C29}";
        private const string PluginName = "HomePageLayoutPlugin";
        private const string PluginVersion = "1.0";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherSupport = "Contact DCF Team.";
        private const string PluginDescription = "HomePageLayout Plugin";
        #endregion

        #region Fields
        /// <summary>
        /// Each of these ids selects one view-model slot in AddContentAsync and RemoveContentAsync,
        /// and together they make up AcceptedContentIds.
        /// </summary>
        private readonly Guid _systemOverviewPluginId = new Guid("{ec21749c-7318-4909-a56f-3d50dbee6f35}");
        private readonly Guid _tilePluginId = new Guid("{6438e451-5b3f-489e-ad00-4cf566e85c6a}");
        private readonly Guid _suggestionPluginId = new Guid("{b7d818af-ae65-4720-bb0e-d32ccfb88046}");


        private readonly IPluginManager _pluginManager;

        private readonly ILog _log;

        private readonly HomePageLayoutView _homePageLayoutView;
        private readonly HomePageLayoutViewModel _homePageLayoutViewModel;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Constructor for the HomePageLayoutPlugin
        /// </summary>
        /// <param name="pluginManager">An instance of an object that derives from the <see cref="IPluginManager"/> interface.</param>
        public HomePageLayoutPlugin(IPluginManager pluginManager, ILogFactory logFactory)
        {
            Requires.NotNull(pluginManager, nameof(pluginManager));
            Requires.NotNull(logFactory, nameof(logFactory));
            // The accepted ids are fixed here from the same three fields the add and remove
            // branches test, so WillAcceptContentAsync agrees with what those methods handle.
            this.AcceptedContentIds = new[] { this._systemOverviewPluginId, this._tilePluginId, this._suggestionPluginId };
            _pluginManager = pluginManager;

            _homePageLayoutView = new HomePageLayoutView();
            // The view's constructor assigns a new HomePageLayoutViewModel as its DataContext, and
            // this cast reads that instance back, so content set on it reaches the same view that
            // is later given to the home page. The view must therefore be built before this line.
            _homePageLayoutViewModel = (HomePageLayoutViewModel)_homePageLayoutView.DataContext;
            _log = logFactory.CreateLogger(PluginName, typeof(HomePageLayoutPlugin));
        }
        #endregion
        #region Public Methods

        /// <inheritdoc />
        public void OnStartPlugin()
        {
            _log.Info("HomePageLayoutPlugin OnStartPlugin() called");

            // Registers the layout view as content of the home page plugin found by type,
            // considering only active plugins.
            _pluginManager.FindPluginByType<IThickClientHomePagePlugin>(PluginResolution.ResolveOnlyActive).AddContentAsync(_homePageLayoutView);
        }

        /// <inheritdoc />
        public void OnStopPlugin()
        {
            _log.Info("HomePageLayoutPlugin OnStopPlugin() called");
        }


        /// <inheritdoc />
        public IEnumerable<Guid> AcceptedContentIds { get; }

        /// <inheritdoc />
        public Task<bool> AddContentAsync(ILayoutCoordinatorContent layoutCoordinatorContent)
        {
            Requires.NotNull(layoutCoordinatorContent, nameof(layoutCoordinatorContent));
            // Content is routed by its Owner id. An owner matching none of the three reaches the
            // else branch, which leaves every slot unchanged and yields false. Adding again for
            // the same owner replaces that slot's earlier content.
            if (layoutCoordinatorContent.Owner == this._systemOverviewPluginId)
            {
                _log.Info("HomePageLayoutPlugin AddContentAsync - SystemOverviewContent added");
                _homePageLayoutViewModel.SystemOverviewContent = layoutCoordinatorContent.Content;
                
            }
            else if (layoutCoordinatorContent.Owner == this._tilePluginId)
            {
                _log.Info("HomePageLayoutPlugin AddContentAsync - TilesContent added");
                _homePageLayoutViewModel.TilesContent = layoutCoordinatorContent.Content;
                
            }
            else if (layoutCoordinatorContent.Owner == this._suggestionPluginId)
            {
                _log.Info("HomePageLayoutPlugin AddContentAsync - SuggestionsContent added");
                _homePageLayoutViewModel.SuggestionsContent = layoutCoordinatorContent.Content;
            }
            else
            {
                _log.Info("HomePageLayoutPlugin AddContentAsync - ContentId did not match - " + layoutCoordinatorContent.Owner.ToString());
                return Task.FromResult(false);
            }
            return Task.FromResult(true);


        }

        /// <inheritdoc />
        public Task<bool> RemoveContentAsync(Guid contentId)
        {
            // Guid.Empty is rejected before any matching takes place.
            Requires.NotEmpty(contentId, nameof(contentId));
            if (contentId == this._systemOverviewPluginId)
            {
                _log.Info("HomePageLayoutPlugin RemoveContentAsync - SystemOverviewContent removed");
                // Setting the slot to null goes through SetProperty, which raises a change
                // notification only if the slot held content.
                _homePageLayoutViewModel.SystemOverviewContent = null;
                
            }
            else if (contentId == this._tilePluginId)
            {
                _log.Info("HomePageLayoutPlugin RemoveContentAsync - TilesContent removed");
                _homePageLayoutViewModel.TilesContent = null;
                
            }
            else if (contentId == this._suggestionPluginId)
            {
                _log.Info("HomePageLayoutPlugin RemoveContentAsync - SuggestionsContent removed");
                _homePageLayoutViewModel.SuggestionsContent = null;
            }
            else
            {
                // An unknown id clears nothing and yields false, mirroring AddContentAsync.
                _log.Info("HomePageLayoutPlugin RemoveContentAsync - ContentId did not match - "+contentId.ToString());
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        public Task<bool> WillAcceptContentAsync(Guid contentId)
        {
            // The result is membership in the three-id array. For example, the tile owner's id
            // yields true, while any other id yields false.
            return Task.FromResult(this.AcceptedContentIds.Contains(contentId));
        }

        #endregion
    }
}
