/*
 * Shows an audio on-screen display inside a host window and closes it after a period of inactivity
 * that depends on where the mouse is and whether the window has focus. On load the control finds
 * its window, hooks the mouse, focus, key and (for one display type) closing events, and brings
 * the window to the front. A one-second timer counts ticks and picks a close deadline from the
 * mouse and focus flags that the event handlers set. Closing always goes through the view model's
 * CloseCustomOSD, and the closing hook makes sure that call runs even when the window is closed
 * another way.
 */
using Torritix.Client.Framework.UX.WPF;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Torritix.Client.Framework.Common;
using Torritix.UUE.SystrayPopupPlugin.Audio.ViewModel;
using Torritix.UUE.SystrayPopupPlugin.Model;

namespace Torritix.UUE.SystrayPopupPlugin.Audio.Views
{
    /// <summary>
    /// Interaction logic for GenericAudioOsdView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class GenericAudioOsdView : UserControl
    {
        /// <summary>
        /// Set by the mouse handlers; _isMouseLeave is also cleared by the timer once it has reset
        /// the count, so both flags can be false again after a leave.
        /// </summary>
        private bool _isMouseLeave;
        private bool _isMouseEnter;
        private bool _isWindowFocused;

        /// <summary>
        /// Counts in one-second ticks: _osdTimerValue holds the ticks since the last reset, so 5
        /// means about five seconds.
        /// </summary>
        private readonly DispatcherTimer _genericAudioTimer = new DispatcherTimer();
        private double _osdTimerValue;
        private readonly ILog _log;
        private readonly GenericAudioOsdViewModel _viewModel;
        private Window _window;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="genericAudioOsdViewModel"></param>
        /// <param name="log"></param>
        public GenericAudioOsdView(GenericAudioOsdViewModel genericAudioOsdViewModel, ILog log)
        {
            InitializeComponent();
            _log = log;

            _viewModel = genericAudioOsdViewModel;
            DataContext = _viewModel;

            // The timer starts counting at construction, before the control is loaded into a
            // window.
            _genericAudioTimer.Interval = TimeSpan.FromSeconds(1);
            _genericAudioTimer.Tick += GenericAudioTimer_Tick;
            _genericAudioTimer.Start();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseEnter = true;
            _isMouseLeave = false;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseEnter = false;
            _isMouseLeave = true;
        }

        private void WindowOnGotFocus(object sender, RoutedEventArgs e)
        {
            _isWindowFocused = true;
        }

        private void WindowOnLostFocus(object sender, RoutedEventArgs e)
        {
            _isWindowFocused = false;
        }

        private void GenericAudioOsdViewCntrl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _window = Window.GetWindow(this);
                if (_window != null)
                {
                    // The display type's enum name becomes the window's automation name, so screen
                    // readers announce which display is shown.
                    AutomationProperties.SetName(_window, _viewModel.OnScreenDisplay.ToString());
                    _window.PreviewKeyDown += Window_PreviewKeyDown;

                    _window.MouseEnter += UserControl_MouseEnter;
                    _window.MouseLeave += UserControl_MouseLeave;
                    _window.GotFocus += WindowOnGotFocus;
                    _window.LostFocus += WindowOnLostFocus;
                    // Only this display type intercepts a close that comes from outside this view,
                    // such as the window's close button.
                    if(_viewModel.OnScreenDisplay == OnScreenDisplayType.VoiceQualityMonitoringOption)
                    {
                        _window.Closing += WindowClosing;
                    }

                    //Bring the window into view and set the focus so that this window
                    //comes up when Alt + Tab is pressed.
                    if (_window.WindowState == WindowState.Minimized)
                    {
                        _window.WindowState = WindowState.Normal;
                    }

                    _window.Activate();
                    // Turning Topmost off and on again lifts the window above other topmost
                    // windows instead of leaving its z-order unchanged.
                    _window.Topmost = false;
                    _window.Topmost = true;
                    _window.Focus();

                    // Queued at Render priority, so it runs after the window's pending layout and
                    // render work.
                    Dispatcher.InvokeAsync(() => { _window.ShowAndActivate(); }, DispatcherPriority.Render);
                }

                var controlContainer = this.Parent as ContentControl;

                if (controlContainer != null)
                {
                    controlContainer.IsTabStop = false;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CloseWindow();
            }
        }

        private void GenericAudioOsdViewCntrl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the tick handler, so the timer can no longer close the window after unload.
            _osdTimerValue = 0;
            _genericAudioTimer.Tick -= GenericAudioTimer_Tick;
            if (_window != null)
            {
                _window.PreviewKeyDown -= Window_PreviewKeyDown;

                _window.MouseEnter -= UserControl_MouseEnter;
                _window.MouseLeave -= UserControl_MouseLeave;
                _window.GotFocus -= WindowOnGotFocus;
                _window.LostFocus -= WindowOnLostFocus;
                _window.Closing -= WindowClosing;
            }
        }

        /// <summary>
        /// Example: with no mouse and no focus, the fifth tick closes the window; with the mouse
        /// inside, it closes at tick 30; a leave resets the count to 0. After that reset both mouse
        /// flags are false, so five more idle ticks close it. Entering does not reset the count. If
        /// the window is focused and neither mouse flag is set, no branch matches and the window
        /// stays open.
        /// </summary>
        private void GenericAudioTimer_Tick(object sender, EventArgs e)
        {
            _osdTimerValue++;

            //Once Mouse Enter - WaitTimer reset & cursor move away
            if (!_isMouseLeave && !_isMouseEnter && !_isWindowFocused)
            {
                if (_osdTimerValue >= 5)
                {
                    _genericAudioTimer.Stop();
                    CloseWindow();
                }
            }
            else if (!_isMouseLeave && _isMouseEnter)
            {
                if (_osdTimerValue >= 30)
                {
                    _genericAudioTimer.Stop();
                    CloseWindow();
                }
            }
            else if (_isMouseLeave && !_isMouseEnter)
            {
                // reset wait timer 
                _genericAudioTimer.Stop();
                _osdTimerValue = 0;
                _isMouseLeave = false;
                _genericAudioTimer.Start();
            }
        }

        /// <summary>
        /// WindowClosing is detached first, so the close that CloseCustomOSD starts is not
        /// cancelled and routed back through the closing hook.
        /// </summary>
        private void CloseWindow()
        {
            if (_window != null)
            {
                _window.Closing -= WindowClosing;
            }
            _viewModel.CloseCustomOSD();
        }

        /// <summary>
        /// The first close is cancelled so that CloseCustomOSD can run on the dispatcher. Then
        /// IsCloseCalled is set, the handler is detached and Close is called again, and that second
        /// close goes through. If IsCloseCalled is already true, the close goes ahead untouched.
        /// </summary>
        private async void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_viewModel.IsCloseCalled)
            {
                e.Cancel = true;
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() => { _viewModel.CloseCustomOSD(); });
                });
                if (_window != null)
                {
                    _viewModel.IsCloseCalled = true;
                    _window.Closing -= WindowClosing;
                    _window.Close();
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The XAML Loaded and Unloaded events are forwarded to the named handlers.
            GenericAudioOsdViewCntrl_Loaded(sender, e);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            GenericAudioOsdViewCntrl_Unloaded(sender, e);
        }
    }
}
