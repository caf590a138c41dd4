using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;

namespace BELVEDOR.ThickClient.HomePageLayoutPlugin
{
    /// <summary>
    /// View model for home page layout plugin
    /// </summary>
    public class HomePageLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// Each field backs one row of the layout view; null means the row shows nothing.
        /// </summary>
        private FrameworkElement _systemOverviewContent;
        private FrameworkElement _tilesContent;
        private FrameworkElement _suggestionsContent;

        /// <summary>
        /// System Overview Content
        /// </summary>
        public FrameworkElement SystemOverviewContent
        {
            get => _systemOverviewContent;
            // SetProperty raises PropertyChanged only when the value actually changes, which is
            // what refreshes the Content bindings in the view.
            set => SetProperty(ref _systemOverviewContent,value);
        }

        /// <summary>
        /// Tiles content
        /// </summary>
        public FrameworkElement TilesContent
        {
            get => _tilesContent;
            set => SetProperty(ref _tilesContent, value);
        }

        /// <summary>
        /// Suggestion content
        /// </summary>
        public FrameworkElement SuggestionsContent
        {
            get => _suggestionsContent;
            set => SetProperty(ref _suggestionsContent, value);
        }
    }
}
