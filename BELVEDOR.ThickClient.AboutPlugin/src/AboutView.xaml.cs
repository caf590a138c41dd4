using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using BELVEDOR.ThickClient.Interfaces;
using System.Windows.Automation;

namespace BELVEDOR.ThickClient.AboutPlugin
{
    /// <summary>
    /// View in term of MVVM: Model-View-ViewModel pattern.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class AboutView : UserControl
    {
        private readonly IAboutViewModel? _aboutViewModel;

        /// <summary>
        /// Construction for UI code, Comp API:InitializeComponent must be called first in constructor.
        /// </summary>
        public AboutView()
        {
            // InitializeComponent must run before DataContext is assigned, so the bindings
            // declared in XAML already exist to receive it.
            InitializeComponent();

            // If the container is unconfigured, GetService returns null and the DataContext is
            // left inherited. The page then renders without bound data rather than throwing.
            _aboutViewModel = AboutPlugin.AboutPluginIoc?.GetService<IAboutViewModel>();
            if (null != _aboutViewModel)
            {
                this.DataContext = _aboutViewModel;
            }
        }
    }
}
