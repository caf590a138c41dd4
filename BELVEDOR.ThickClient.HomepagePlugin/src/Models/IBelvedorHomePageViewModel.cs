using System.Windows;

namespace BELVEDOR.ThickClient.HomepagePlugin.Models
{
    public interface IBelvedorHomePageViewModel
    {
        /// <summary>
        /// UI Control from BELVEDORHomePage Plugin
        /// </summary>
        public FrameworkElement HomePageContent { get; set; }
    }
}
