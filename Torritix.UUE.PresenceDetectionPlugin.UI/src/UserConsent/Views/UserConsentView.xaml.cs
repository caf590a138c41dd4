/*
 * Code-behind for the user consent page; it only loads the markup, and this is the type
 * UserConsentPlugin reports as its PageType.
 */
namespace Torritix.UUE.PresenceDetectionPlugin.UI.UserConsent.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UserConsentView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class UserConsentView : UserControl
    {
        public UserConsentView()
        {
            this.InitializeComponent();
        }
    }
}
