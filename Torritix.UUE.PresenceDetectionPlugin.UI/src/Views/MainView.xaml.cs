using Torritix.Client.Framework.UX.WPF;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();

            // Process pending dispatcher work down to render priority before continuing
            Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.Render);
        }
    }
}
