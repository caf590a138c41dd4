namespace BELVEDOR.ThickClient.CorePlugins;

using CommunityToolkit.Mvvm.DependencyInjection;

using Torritix.Client.Framework.UX.WPF;

using BELVEDOR.ThickClient.Interfaces;

/// <summary>
/// Interaction logic for SuggestionPluginView.xaml
/// </summary>
public partial class SuggestionPluginView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SuggestionPluginView" /> class.
    /// </summary>
    public SuggestionPluginView()
    {
        this.InitializeComponent();
        // DataContext is left unset when SuggestionPlugin has not yet configured the shared
        // container.
        ISuggestionPluginViewModel? viewModel =
                SuggestionPlugin.SuggestionPluginIoc.GetService<ISuggestionPluginViewModel>();

        if (viewModel != null)
        {
            DataContext = viewModel;
        }
    }

}
