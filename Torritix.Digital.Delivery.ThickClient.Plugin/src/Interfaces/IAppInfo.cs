using Torritix.Digital.Delivery.ThickClient.Plugin;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Interfaces
{
    /// <summary>
    /// Describes one installable or preinstalled item and how to detect and launch it. Most members
    /// are settable so a loader can fill them from configuration after construction.
    /// </summary>
    public interface IAppInfo
    {
        /// <summary>
        /// Identifies the item across the plug-in; IAppManager.Find and the agent's install calls
        /// all key on this value.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Selects which configuration style the item was defined with, and so which of the
        /// detection and launch members apply.
        /// </summary>
        AppInfoConfigChoice ConfigType { get; set; }

        string UWPPackageId { get; set; }

        /// <summary>
        /// Kept as a WPF Visibility rather than a bool so views can bind to it without a converter.
        /// </summary>
        Visibility IsVisible { get; set; }

        /// <summary>
        /// Read-only here; implementations decide how it relates to DetectIfInstalled.
        /// </summary>
        bool IsInstalled { get; }

        string Name { get; set; }

        BitmapSource IconSource { get; set; }

        BitmapSource ButtonIconSource { get; set; }

        /// <summary>
        /// Download Status, Ready to download, Installed, update, etc.
        /// </summary>
        string Status { get; set; }

        /// <summary>
        /// Command line to execute the application
        /// </summary>
        string CommandLineArguments { get; set; }

        /// <summary>
        /// Executable name, kept apart from PathToLaunch so detection and launch can use it
        /// separately.
        /// </summary>
        string ExeName { get; set; }

        /// <summary>
        /// This is the path to the application that we are going to launch. If it has a variable that should be
        /// replaced then we should put it here.
        /// </summary>
        string PathToLaunch { get; set; }

        /// <summary>
        /// Display this application in our special in the Torritix Utility Entitlement Listing
        /// </summary>
        bool DisplayInSpecialTorritixUtilityList { get; set; }

        /// <summary>
        /// Takes precedence over the path-based launch when set.
        /// </summary>
        string LaunchUrl { get; set; } // if set, will try to open this url

        /// <summary>
        /// This method will be used when the AppInfo object is used to launch something. It will
        /// determine the correct way to launch the item.
        /// </summary>
        void LaunchApp();

        /// <summary>
        /// Will determine if we are installed. Used to initially determine the status of the
        /// Action Button for each appinfo, if installed has been requested
        /// </summary>
        /// <returns></returns>
        bool DetectIfInstalled();

        /// <summary>
        /// Will be set to true if the application has a message center banner below the entitlement.
        /// For the same software, if their entitlement count is more than one and if any one of them has a Q_body_sku
        /// containing TSK1, then the application will have a message banner
        /// </summary>
        Visibility IsShowSeparator { get; set; }

        /// <summary>
        /// This is the current text of the text label on the action button. 
        /// It will be one of the following, install, ready, launch
        /// </summary>
        string ActionButtonText { get; set; }

        /// <summary>
        /// Property to check if the root cert hash is valid
        /// </summary>
        String RootCertHash { get; set; }

        /// <summary>
        /// Used with RootCertHash when checking the signer of the launched binary.
        /// </summary>
        String LeafCertIssuedTo { get; set; }

        /// <summary>
        /// For applications where we need to use hybrid installation method (append version number to registry key name),
        /// we need to accept the registry key name override, e.g. torritix.com.powermanager
        /// </summary>
        String HybridDetectVersionRegistryKeyName { get; set; }
        /// <summary>
        /// For applications where we need to use hybrid installation method (append version number to registry key name),
        /// we need to accept the registry key value name to search, e.g. Version
        /// </summary>
        String HybridDetectVersionRegistryKeyValueName { get; set; }
        /// <summary>
        /// Version used with the two hybrid registry names above to build the detection key name.
        /// </summary>
        String HybridDetectVersion { get; set; }
    }
}
