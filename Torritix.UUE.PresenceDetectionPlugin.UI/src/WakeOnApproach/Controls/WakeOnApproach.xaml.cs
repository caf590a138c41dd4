using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.WakeOnApproach.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class WakeOnApproach 
    {
        public static readonly DependencyProperty WakeOnApproachToggleOnProperty = DependencyProperty.Register(
            "WakeOnApproachToggleOn",
            typeof(bool),
            typeof(WakeOnApproach));
        public static readonly DependencyProperty IsSetupFacialRecognitionClickedProperty = DependencyProperty.Register(
           "IsSetupFacialRecognitionClicked",
           typeof(bool),
           typeof(WakeOnApproach));
        public static readonly DependencyProperty WakeOnApproachExpandedProperty = DependencyProperty.Register(
           "WakeOnApproachExpanded",
           typeof(bool),
           typeof(WakeOnApproach));
        
        /// <summary>
        /// The event signaled when user toggles WakeOnApproachToggle Button control
        /// </summary>
        public static readonly RoutedEvent OnWakeOnApproachToggleButtonCheckedEvent = EventManager.RegisterRoutedEvent(nameof(OnWakeOnApproachToggleButtonChecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WakeOnApproach));
        
        public WakeOnApproach()
        {
            InitializeComponent();
        }

        public bool WakeOnApproachToggleOn
        {
            get { return (bool)GetValue(WakeOnApproachToggleOnProperty); }
            set
            {
                SetValue(WakeOnApproachToggleOnProperty, value);
                // Every set raises the toggle event, including sets that come from a binding
                // update rather than the user.
                RaiseEvent(new RoutedEventArgs(OnWakeOnApproachToggleButtonCheckedEvent));
            }
        }

        public bool IsSetupFacialRecognitionClicked
        {
            get { return (bool)GetValue(IsSetupFacialRecognitionClickedProperty); }
            set
            {
                SetValue(IsSetupFacialRecognitionClickedProperty, value);
            }
        }
        public bool WakeOnApproachExpanded
        {
            get { return (bool)GetValue(WakeOnApproachExpandedProperty); }
            set
            {
                SetValue(WakeOnApproachExpandedProperty, value);
            }
        }
        /// <summary>
        /// To handle Setup Facial Recognition click
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void FacialRecognition_Click(object sender, RoutedEventArgs e)
        {
            // Setting true is what makes the bound view model open the sign-in settings page; a
            // second click sets the same value, so it only triggers again if the value was reset
            // in between.
            IsSetupFacialRecognitionClicked = true;
        }
        /// <summary>
        /// Wake on Approach Toggle button event handler
        /// </summary>
        public event RoutedEventHandler OnWakeOnApproachToggleButtonChecked
        {
            add { AddHandler(OnWakeOnApproachToggleButtonCheckedEvent, value); }
            remove { RemoveHandler(OnWakeOnApproachToggleButtonCheckedEvent, value); }
        }

        /// <summary>
        ///  Function for Toggle button logic.
        /// </summary>
        /// <param name="sender">Parameter holding event sender</param>
        /// <param name="e">Parameter holding Event args.</param>
        private void WakeOnApproachCard_OnToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OnWakeOnApproachToggleButtonCheckedEvent));
        }

        /// <summary>
        /// This method is called when user presses any key down in the setup facial recognition section.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void HyperLink_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Space and Enter are treated as activation so the link works from the keyboard;
            // marking the event handled stops the key from reaching other handlers.
            if (Key.Space == e.Key || Key.Enter == e.Key)
            {
                e.Handled = true;
                IsSetupFacialRecognitionClicked = true;
            }
        }
    }
}
