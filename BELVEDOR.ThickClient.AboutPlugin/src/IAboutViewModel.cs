using System.Windows;
using System.Windows.Input;
using IConsole = Torritix.Client.Framework.UX.WPF.IConsole;

namespace BELVEDOR.ThickClient.AboutPlugin
{
    /// <summary>
    /// View model inner workings of the page/view using Model-View-ViewModel Pattern
    /// </summary>
    public interface IAboutViewModel
    {

        /// <summary>
        /// The text to display for copyright
        /// </summary>
        string CopyrightText { get; set; }

        /// <summary>
        /// The product information to display
        /// </summary>
        IProductInfo ProductInfo { get; }

        /// <summary>
        /// The text to display in the main window
        /// </summary>
        string MainText { get; set; }
        
        /// <summary>
        /// The text to display for the license agreement
        /// </summary>
        string LicenseAgreementText { get; set; }

        /// <summary>
        /// The text to display for the privacy notice
        /// </summary>
        string PrivacyNoticeText { get; set; }

        /// <summary>
        /// The text to display for disclaimer
        /// </summary>
        string DisclaimerText { get; set; }

        /// <summary>
        /// The text to display in the done button
        /// </summary>
        string OkText { get; set; }
        /// <summary>
        /// Handle a button was clicked, done (along with the Esc Key)
        /// </summary>
        ICommand OkCommand { get; set; }

        /// <summary>
        /// Handle a link was clicked
        /// </summary>
        ICommand LinkCommand { get; set; }

        /// <summary>
        /// FrameworkElement provided by the log collector plugin
        /// </summary>
        FrameworkElement? AboutPluginLogCollectorUI { get; }

        /// <summary>
        /// When AboutPlugin is unloaded, UnloadAboutPluginLogCollectorUI is used to invoke IAboutPluginLogCollector.OnAboutPluginLogCollectorUnloaded
        /// </summary>
        void UnloadAboutPluginLogCollectorUI();
    }
}
