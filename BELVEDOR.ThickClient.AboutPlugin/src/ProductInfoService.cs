/*
 * Fills the injected IProductInfo from localized resources and the executing assembly's file
 * metadata, then returns that same instance, so every call overwrites one object rather than
 * creating a new one.
 */
using BELVEDOR.ThickClient.Interfaces;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using DateTime = System.DateTime;

namespace BELVEDOR.ThickClient.AboutPlugin
{
    /// <summary>
    /// Implements <see cref="IProductInfoService"/>
    /// </summary>
    public class ProductInfoService : IProductInfoService
    {
        private readonly IProductInfo _productInfo;

        public ProductInfoService(IProductInfo productInfo)
        {
            _productInfo = productInfo;
        }

        public IProductInfo GetProductInfo()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var ApplicationName = LocalizationManager.Instance?.ResourceManager?.GetString("ApplicationName");
            _productInfo.ProductName = string.Format(BELVEDOR.Resources.Resources.SYTANIX_CONSOLE, ApplicationName);
            _productInfo.Copyright = FileVersionInfo.GetVersionInfo(assembly.Location).LegalCopyright ?? string.Empty;
            _productInfo.BuildVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion ?? string.Empty;
            _productInfo.Version = LocalizationManager.Instance?.ResourceManager?.GetString("AboutView_Version_Text") ?? BELVEDOR.Resources.Resources.AboutView_Version_Text;
            _productInfo.AutomationName = LocalizationManager.Instance?.ResourceManager?.GetString("AboutView_Version_Name") ?? BELVEDOR.Resources.Resources.AboutView_Version_Name;
            // The build date is the assembly file's last write time on disk, in local time.
            System.DateTime fileInfo = new FileInfo(assembly.Location).LastWriteTime;
            // A fixed en-US culture keeps the format (month/day/year with a 12-hour clock)
            // independent of the user's culture.
            _productInfo.BuildDate = fileInfo.ToString(new CultureInfo("en-US"));
            return _productInfo;
        }
    }
}
