/*
 * Code-behind for a WPF preferences control that exposes a bindable IsCameraAccuracy flag and
 * turns clicks on two options into bubbling routed events for parent elements to handle. A key
 * handler lets Enter and Space toggle a UXCheckBox directly and marks the key as handled.
 */
using Torritix.Client.Framework.UX.WPF.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.Preferences.Controls
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>    
    [ExcludeFromCodeCoverage]
    public partial class Preferences
    {
        /// <summary>
        /// Registered without metadata, so the value starts as false until a binding or setter
        /// assigns it.
        /// </summary>
        public static readonly DependencyProperty IsCameraAccuracyProperty =
            DependencyProperty.Register(nameof(IsCameraAccuracy), typeof(bool), typeof(Preferences));

        /// <summary>
        /// Bubble routing lets a containing view listen for this event without holding a reference
        /// to the control.
        /// </summary>
        public static readonly RoutedEvent OnCameraAccuracyCheckedEvent = EventManager.RegisterRoutedEvent(nameof(OnCameraAccuracyChecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Preferences));

        public static readonly RoutedEvent OnExternalMonitorCheckedEvent = EventManager.RegisterRoutedEvent(nameof(OnExternalMonitorChecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Preferences));

        public Preferences()
        {
            InitializeComponent();
        }

        public bool IsCameraAccuracy
        {
            get { return (bool)GetValue(IsCameraAccuracyProperty); }
            set
            {
                SetValue(IsCameraAccuracyProperty, value);
            }
        }

        public event RoutedEventHandler OnCameraAccuracyChecked
        {
            add { AddHandler(OnCameraAccuracyCheckedEvent, value); }
            remove { RemoveHandler(OnCameraAccuracyCheckedEvent, value); }
        }

        public event RoutedEventHandler OnExternalMonitorChecked
        {
            add { AddHandler(OnExternalMonitorCheckedEvent, value); }
            remove { RemoveHandler(OnExternalMonitorCheckedEvent, value); }
        }

        /// <summary>
        /// The raised args carry only the routed event, so listeners must read the check box state
        /// themselves.
        /// </summary>
        private void CameraAccuracy_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OnCameraAccuracyCheckedEvent));
        }

        private void ExternalMonitor_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OnExternalMonitorCheckedEvent));
        }

        private void SpecialUseCaseCheckBox_Click(object sender, KeyEventArgs e)
        {
            
            // Only Enter and Space are intercepted; marking them handled stops further processing
            // of that key.
            if(e.Key == Key.Return || e.Key == Key.Space)
            {
                e.Handled = true;
                // A sender that is not a UXCheckBox still has the key swallowed but nothing is
                // toggled.
                if (sender is UXCheckBox checkBox)
                    checkBox.IsChecked = !checkBox.IsChecked;
            }
        }



    }
}
