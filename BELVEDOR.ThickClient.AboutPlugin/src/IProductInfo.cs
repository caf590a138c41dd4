/*
 * Holds the product details shown on the About page behind an interface and an observable
 * implementation; ProductInfoService fills one instance and the view binds to it. Each setter goes
 * through SetProperty, which raises PropertyChanged only when the new value differs, so the bound
 * UI refreshes when the fields are filled.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BELVEDOR.ThickClient.AboutPlugin
{
    public interface IProductInfo
    {
        string ProductName { get; set; }
        string Copyright { get; set; }
        string BuildVersion { get; set; }
        string BuildDate { get; set; }
        string Version { get; set; }
        string AutomationName { get; set; }

    }
    public class ProductInfo : ObservableObject, IProductInfo
    {
        /// <summary>
        /// Every backing field starts empty, so bindings read an empty string rather than null
        /// before the service sets values.
        /// </summary>
        private string _buildDate = string.Empty;

        private string _buildVersion = string.Empty;

        private string _copyright = string.Empty;

        private string _productName = string.Empty;

        private string _version = string.Empty;

        private string _automationName = string.Empty;
        /// <summary>
        /// DisplayName gives each property a readable label through component model metadata.
        /// </summary>
        [DisplayName("Product Name")]
        public string ProductName
        {
            get { return _productName; }
            set 
            {
                SetProperty(ref _productName, value);
            }
        }

        [DisplayName("Build Date")]
        public string BuildDate
        {
            get { return _buildDate; }
            set 
            {
                SetProperty(ref _buildDate, value);
            }
        }

        [DisplayName("Build Version")]
        public string BuildVersion
        {
            get { return _buildVersion; }
            set 
            {
                SetProperty(ref _buildVersion, value);
            }
        }

        [DisplayName("Copyright")]
        public string Copyright
        {
            get { return _copyright; }
            set 
            {
                SetProperty(ref _copyright, value);
            }
        }

        [DisplayName("Version")]
        public string Version
        {
            get { return _version; }
            set 
            {
                SetProperty(ref _version, value);
            }
        }

        [DisplayName("Automation Name")]
        public string AutomationName
        {
            get { return _automationName; }
            set 
            {
                SetProperty(ref _automationName, value); 
            }
        }
    }
}
