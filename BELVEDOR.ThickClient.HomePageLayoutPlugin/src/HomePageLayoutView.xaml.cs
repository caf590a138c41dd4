/*
 * Builds the layout grid from its markup and sets a new HomePageLayoutViewModel as DataContext,
 * which the layout plugin reads back.
 */
using System.Windows.Controls;

namespace BELVEDOR.ThickClient.HomePageLayoutPlugin
{
    /// <summary>
    /// Interaction logic for HomePageLayoutView.xaml
    /// </summary>
    public partial class HomePageLayoutView : Grid
    {
        public HomePageLayoutView()
        {
            InitializeComponent();
            this.DataContext = new HomePageLayoutViewModel();
        }
    }
}
