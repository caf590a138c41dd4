/*
 * Supplies IApplicationData paths from a company and product name, with the config folder under
 * the machine-wide common application data folder. ApplicationDataSetup passes an instance to
 * ApplicationData.Initialize.
 */
using System;
using System.IO;

namespace Torritix.Client.Framework.Plugin.Update.Contract.Configurations
{
    public sealed class UpdatePluginData: IApplicationData
    {
        public UpdatePluginData(string companyName, string productName)
        {
            ProductName = productName;
            CompanyName = companyName;
        }

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName { get; private set; }

        /// <summary>
        /// Company name
        /// </summary>
        public string CompanyName { get; private set; }

        /// <summary>
        /// Get ProductData Path
        /// </summary>
        public string ConfigFolder
        {
            // With company C and product P this yields <CommonApplicationData>\C\P\Config\,
            // keeping the trailing backslash.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName + "\\" + ProductName + "\\Config\\"); }
        }

        /// <summary>
        /// Returns the install folder
        /// </summary>
        public string InstallFolder
        {
            // Delegates to the static ApplicationData.InstallFolder, which throws until
            // ApplicationData is initialized and returns the executing assembly's directory.
            get { return ApplicationData.InstallFolder; }
        }

        public string GetConfigPathName(string configName)
        {
            return Path.Combine(ConfigFolder, configName);
        }

    }
}
