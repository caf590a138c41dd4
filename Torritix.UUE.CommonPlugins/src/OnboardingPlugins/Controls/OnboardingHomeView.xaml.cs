/*
 * Code-behind for a WPF user control whose constructor only loads its XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class OnboardingHomeView : UserControl
    {
        public OnboardingHomeView()
        {
            InitializeComponent();
        }
    }
}
