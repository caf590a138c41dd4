namespace Torritix.UUE.PowerPlugin.UI.ThermalManagement.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    /// <summary>
    ///  Interaction logic for ThermalManagementView.xaml.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ThermalManagementView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThermalManagementView"/> class.
        /// </summary>
        public ThermalManagementView()
        {
            // Loads the XAML, which declares no content or names.
            InitializeComponent();
        }
    }
}
