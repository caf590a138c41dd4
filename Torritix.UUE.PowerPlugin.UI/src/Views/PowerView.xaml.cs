namespace Torritix.UUE.PowerPlugin.UI.Views
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for PowerView.xaml.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PowerView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerView"/> class.
        /// </summary>
        public PowerView()
        {
            // Builds the visual tree before the dispatcher call below.
            InitializeComponent();
            // Blocks until the dispatcher has handled work at Render priority and above, so layout
            // runs before construction returns.
            Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
        }
    }
}
