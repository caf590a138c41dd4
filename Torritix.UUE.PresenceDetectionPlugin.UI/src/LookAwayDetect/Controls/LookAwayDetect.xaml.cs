using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Torritix.UUE.PresenceDetectionPlugin.UI;

namespace Torritix.UUE.PresenceDetectionPlugin.UI.LookAwayDetect.Controls
{
       /// <summary>
       /// LookAwayDetect Control
       /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class LookAwayDetect : UserControl
    {
        #region Variables
        /// <summary>
        /// Look Away Detect visibility dependency property
        /// </summary>
        public static readonly DependencyProperty LookAwayDetectVisibilityProperty = DependencyProperty.Register(
        nameof(LookAwayDetectVisibility), typeof(bool),
        typeof(LookAwayDetect));

        /// <summary>
        /// Look Away Detect Toggle Enable dependency property
        /// </summary>
        public static readonly DependencyProperty LookAwayDetectToggleEnableProperty = DependencyProperty.Register(
        nameof(LookAwayDetectToggleEnable), typeof(bool),
        typeof(LookAwayDetect));

        /// <summary>
        /// Bound to the lock state, which prevents the user from changing the toggle.
        /// </summary>
        public static readonly DependencyProperty LookAwayDetectToggleLockedProperty = DependencyProperty.Register(
        nameof(LookAwayDetectToggleLocked), typeof(bool),
        typeof(LookAwayDetect));
        /// <summary>
        /// Look Away Detect Toggle dependency property
        /// </summary> 
        public static readonly DependencyProperty LookAwayDetectToggleOnProperty = DependencyProperty.Register(
            nameof(LookAwayDetectToggleOn), typeof(bool),
            typeof(LookAwayDetect));


        /// <summary>
        /// This is a bubbling event, so a parent can handle toggle changes from any card without a
        /// direct reference to it.
        /// </summary>
        public static readonly RoutedEvent OnLookAwayDetectToggleButtonCheckedEvent = EventManager.RegisterRoutedEvent(
            nameof(OnLookAwayDetectToggleButtonChecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LookAwayDetect));
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LookAwayDetect()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///  Gets or sets Look Away Detect Visibility
        /// </summary>
        public bool LookAwayDetectVisibility
        {
            get => (bool)GetValue(LookAwayDetectVisibilityProperty);
            set => SetValue(LookAwayDetectVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets Look Away Detect Toggle Enable.
        /// </summary>
        public bool LookAwayDetectToggleEnable
        {
            get => (bool)GetValue(LookAwayDetectToggleEnableProperty);
            set => SetValue(LookAwayDetectToggleEnableProperty, value);
        }

        public bool LookAwayDetectToggleLocked
        {
            get => (bool)GetValue(LookAwayDetectToggleLockedProperty);
            set => SetValue(LookAwayDetectToggleLockedProperty, value);
        }

        /// <summary>
        /// Gets or sets Look Away Detect Toggle On
        /// </summary>
        public bool LookAwayDetectToggleOn
        {
            get => (bool)GetValue(LookAwayDetectToggleOnProperty);
            set
            {
                // Setting the value from code also raises the toggle event, so handlers run for
                // programmatic changes as well as clicks.
                SetValue(LookAwayDetectToggleOnProperty, value);
                RaiseEvent(new RoutedEventArgs(LookAwayDetect.OnLookAwayDetectToggleButtonCheckedEvent));
            }
        }

        /// <summary>
        /// Gets or sets the Look Away Detect Toggle button Event Handler
        /// </summary>
        public event RoutedEventHandler OnLookAwayDetectToggleButtonChecked
        {
            add
            {
                AddHandler(OnLookAwayDetectToggleButtonCheckedEvent, value);
            }
            remove
            {
                RemoveHandler(OnLookAwayDetectToggleButtonCheckedEvent, value);
            }
        }
        #endregion
        #region Private Method

        /// <summary>
        /// Raise Look Away Detect Toggle button clicked event
        /// </summary>
        /// <param name="sender">Look Away Detect Toggle Button</param>
        /// <param name="e">Event Arguments</param>
        private void LookAwayDetect_OnToggleButtonChecked(object sender, RoutedEventArgs e)
        {
            // The inner card's toggle event is re-raised as this control's own routed event, so
            // consumers do not need to know about the inner card.
            RaiseEvent(new RoutedEventArgs(LookAwayDetect.OnLookAwayDetectToggleButtonCheckedEvent));
        }
        #endregion
    }
}
