/*
 * Code-behind that loads the XAML page and binds it to the shared home page view model singleton.
 */
using System.Windows.Controls;
using BELVEDOR.ThickClient.HomepagePlugin.ViewModels;

namespace BELVEDOR.ThickClient.HomepagePlugin;

/// <summary>
/// Interaction logic for BelvedorHomePage.xaml
/// </summary>
public partial class BelvedorHomePage
{
    public BelvedorHomePage() 
    {
        InitializeComponent();
        DataContext = BelvedorHomePageViewModel.Instance;
    }
}
