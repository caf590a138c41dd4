namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.PrivacyShortcuts.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    /// <summary>
    /// A control <see cref="PrivacyShortcutsView"/> which represents main view for Privacy Shortcuts Plugin.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PrivacyShortcutsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyShortcutsView"/> class.
        /// </summary>
        public PrivacyShortcutsView()
        {
            // Loads the XAML for this panel; its data comes from the privacy shortcuts view model.
            this.InitializeComponent();
        }
    }
}
