namespace BELVEDOR.ThickClient.CorePlugins;


using Torritix.Client.Framework.UX.WPF;


/// <summary>
/// Interaction logic for BasicTilePluginView.xaml
/// </summary>
public partial class BasicTilePluginView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BasicTilePluginView" /> class.
    /// </summary>
    public BasicTilePluginView()
    {
        this.InitializeComponent();
        // DataContext is left unset when the plugin has not yet configured the shared container.
        IBasicTilePluginViewModel? viewModel =
                BasicTilePlugin.BasicTilePluginIoc.GetService<IBasicTilePluginViewModel>();

        if (viewModel != null)
        {
            this.DataContext = viewModel;
        }
    }

}
