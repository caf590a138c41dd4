namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    /// <summary>
    /// A control <see cref="PreferencesMainView"/> which represents main view for Alert Preference Plugin.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PreferencesMainView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesMainView"/> class.
        /// </summary>
        public PreferencesMainView()
        {
            // Loads the XAML that stacks the critical alerts panel above the privacy shortcuts
            // panel.
            InitializeComponent();
        }
    }
}
