/*
 * Builds the suggestion view, then resolves its view model from the plugin's service locator and
 * uses it as the data context.
 */
using SuggestionPlugin;
using System.Windows.Controls;


namespace BELVEDOR.ThickClient.CorePlugins
{
    /// <summary>
    /// Interaction logic for SuggestionPluginView.xaml
    /// </summary>
    public partial class SuggestionPluginView : UserControl
    {
        public SuggestionPluginView()
        {
            InitializeComponent();

            var viewModel = SuggestionPluginIoc.GetService<ISuggestionPluginViewModel>();
            // If no view model is resolved, DataContext stays unset and the view's bindings have
            // no source.
            if (viewModel != null)
            {
                this.DataContext = viewModel;
            }
        }

    }
}
