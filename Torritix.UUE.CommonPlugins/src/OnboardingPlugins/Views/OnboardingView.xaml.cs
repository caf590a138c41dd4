/*
 * Code-behind for the control the plugin exposes as its page type; it only loads its XAML markup.
 */
namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for OnboardingView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class OnboardingView : UserControl
    {
        public OnboardingView()
        {
            InitializeComponent();
        }
    }
}
