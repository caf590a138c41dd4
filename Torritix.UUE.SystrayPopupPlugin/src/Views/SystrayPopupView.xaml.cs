/*
 * Sets up the content of an on-screen notification popup. On load it finds the host Window, hooks
 * that window's key, mouse and focus events, and brings it to the front. A one-second
 * DispatcherTimer counts into the view model's GenericOSDTimerValue. The mouse and focus flags set
 * by the window handlers decide when the timer stops and fires OSDTimoutCommand. Escape and a left
 * click are sent to view model commands. On unload the handlers are removed and
 * ClosingCustomPopupNotificationId is raised with the view model's NotificationId.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Dialogs.WPF;
using Torritix.UUE.CoreCommon.Common;
using Torritix.UUE.SystrayPlugin.Core.Helpers;
using Torritix.UUE.SystrayPopupPlugin.Audio.Views;
using Torritix.UUE.SystrayPopupPlugin.Interfaces;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Torritix.UUE.SystrayPopupPlugin.Views
{
    [ExcludeFromCodeCoverage]
    public partial class SystrayPopupView : UserControl
    {
        /// <summary>
        /// Kept from Loaded so that Unloaded can remove the same handlers.
        /// </summary>
        private Window? _window;
        /// <summary>
        /// Written by the window's mouse and focus handlers and by PopupRefresh; read only by the
        /// timer tick.
        /// </summary>
        private bool _isMouseEnter = false, _isMouseLeave = false, _isKeyboardFocus = false;
        private DispatcherTimer? _genericOSDTimer;

        private readonly ISystrayPopupViewModel _viewModel;
        private readonly ISystrayPopupPlugin? _systrayPopupPlugin;
        private readonly ILog? _log;
        public event EventHandler<Guid>? ClosingCustomPopupNotificationId;

        public SystrayPopupView(ISystrayPopupViewModel systrayPopupViewModel, ISystrayPopupPlugin? systrayPopupPlugin, ILog? log)
        {
            InitializeComponent();
            _viewModel = systrayPopupViewModel;
            _systrayPopupPlugin = systrayPopupPlugin;
            _log = log;
            DataContext = _viewModel;
            // A refresh clears all three flags and keyboard focus, so the next tick treats the
            // popup as untouched; the counter itself is not reset there.
            _viewModel.PopupRefresh += _viewModel_PopupRefresh;
            _genericOSDTimer = new DispatcherTimer();
            _genericOSDTimer.Interval = TimeSpan.FromSeconds(1);
            _genericOSDTimer.Tick += _genericOSDTimer_Tick;
            // Started only here; the tick stops it when the timeout fires, so the timeout command
            // runs at most once per view.
            _genericOSDTimer.Start();
        }

        private void _viewModel_PopupRefresh(object? sender, EventArgs e)
        {
            _isMouseEnter = false;
            _isMouseLeave = false;
            _isKeyboardFocus = false;
            Keyboard.ClearFocus();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _window = NotificationSystrayHelpers.FindParent<Window>(this);

                if (_window != null)
                {
                    if (_window is UxPopup popup)
                    {
                        popup.HeaderIcon = (System.Windows.Media.Geometry)this.FindResource("PopupHeaderIcon");
                        popup.Title = string.Empty;
                        // Only a user close of a GenericReminderToaster popup asks the plugin to
                        // close the noise form; other closes are ignored here.
                        popup.Closing += (object? s, CancelEventArgs x) =>
                        {
                            if (popup.UserClosed && _viewModel.ScreenDisplayType == Torritix.UUE.CoreCommon.Notification.NotificationEnums.OnScreenDisplayType.GenericReminderToaster)
                            {
                                _log?.Info($"OSD Popup Closed by (X) button");
                                _systrayPopupPlugin?.CloseNoiseForm(false);
                            }
                        };
                    }

                    if (_viewModel.ScreenDisplayType != null && _viewModel.ScreenDisplayType == Torritix.UUE.CoreCommon.Notification.NotificationEnums.OnScreenDisplayType.GenericReminderToaster)
                    {
                        // The display type's name becomes the window's automation name.
                        AutomationProperties.SetName(_window, _viewModel.ScreenDisplayType.ToString());
                    }

                    _window.PreviewKeyDown += Window_KeyDown;
                    _window.MouseDown += Window_MouseDown;
                    _window.MouseEnter += _window_MouseEnter;
                    _window.MouseLeave += _window_MouseLeave;
                    _window.GotFocus += _window_GotFocus;
                    _window.LostFocus += _window_LostFocus;
                    // The window is restored if minimized and then activated; setting Topmost to
                    // false and back to true applies the topmost flag again.
                    if (_window.WindowState == WindowState.Minimized)
                    {
                        _window.WindowState = WindowState.Normal;
                    }
                    _window.Activate();
                    _window.Topmost = false;
                    _window.Topmost = true;
                    _window.Focus();
                    // Deferred to ApplicationIdle, so it runs after the work already queued on the
                    // dispatcher.
                    _ = Dispatcher.InvokeAsync(() =>
                    {
                        _ = _window.ShowAndActivate();
                    }, DispatcherPriority.ApplicationIdle);
                }

                if (Parent is ContentControl parent)
                {
                    // The host content control is removed from the Tab order.
                    parent.IsTabStop = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Counts the seconds the popup is shown; as the audio popup does, it times out after 5 seconds untouched or
        /// 30 seconds under the mouse, and a mouse leave starts the count again.
        /// </summary>
        private void _genericOSDTimer_Tick(object? sender, EventArgs e)
        {
            // Example: the mouse leaves when the value is 12, so the next tick raises it to 13 and
            // then resets it to 0. Four more ticks bring it to 4. The fifth brings it to 5 and
            // fires the timeout, unless the window has focus or the mouse has come back.
            _viewModel.GenericOSDTimerValue++;
            if (_isMouseLeave && !_isMouseEnter)
            {
                _viewModel.GenericOSDTimerValue = 0;
                _isMouseLeave = false;
            }
            else if ((!_isMouseEnter && !_isKeyboardFocus && _viewModel.GenericOSDTimerValue >= 5) || (_isMouseEnter && _viewModel.GenericOSDTimerValue >= 30))
            {
                _genericOSDTimer?.Stop();
                // The timer stops before the command runs, so a slow command cannot be re-entered
                // by later ticks.
                _viewModel.OSDTimoutCommand?.Execute(_viewModel.ScreenDisplayType?.ToString());
            }
        }

        private void _window_LostFocus(object sender, RoutedEventArgs e)
        {
            _isKeyboardFocus = false;
        }

        private void _window_GotFocus(object sender, RoutedEventArgs e)
        {
            _isKeyboardFocus = true;
        }

        private void _window_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseEnter = false;
            _isMouseLeave = true;
        }

        private void _window_MouseEnter(object sender, MouseEventArgs e)
        {
            _isMouseEnter = true;
            _isMouseLeave = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape runs the same close command with the panel name "OdNotificationPanel" as
                // its argument.
                _viewModel.CloseButtonClickCommand?.Execute("OdNotificationPanel");
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Only the left button counts as a body click.
                _viewModel?.BodyClickCommand?.Execute(null);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
            {
                _window.PreviewKeyDown -= Window_KeyDown;
                _window.MouseDown -= Window_MouseDown;
                _window.MouseEnter -= _window_MouseEnter;
                _window.MouseLeave -= _window_MouseLeave;
                _window.GotFocus -= _window_GotFocus;
                _window.LostFocus -= _window_LostFocus;
                // The event is raised only when Loaded found a window.
                OnClosingUpdCustomPopupNotificationId(_viewModel.NotificationId);
            }
        }

        protected virtual void OnClosingUpdCustomPopupNotificationId(Guid notificatonId)
        {
            ClosingCustomPopupNotificationId?.Invoke(this, notificatonId);
        }
    }
}
