namespace Torritix.UUE.CommonPlugins.AlertPreferencePlugins.CriticalAlerts.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    /// <summary>
    /// A control <see cref="AlertPreferenceView"/> which represents the view for alert preference plugin.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class AlertPreferenceView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlertPreferenceView"/> class.
        /// </summary>
        public AlertPreferenceView()
        {
            InitializeComponent();
        }
    }
}
