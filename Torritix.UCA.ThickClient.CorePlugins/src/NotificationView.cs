namespace BELVEDOR.ThickClient.CorePlugins;

using System;
using System.Windows;
using System.Windows.Controls;

using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.Controls;

using Microsoft.Win32;

/// <summary>
/// Represents a view for displaying in-app notifications with dynamic placement and sizing.
/// </summary>
internal class NotificationView
        : INotificationView
{
    private bool _disposedValue;
    private readonly IWindowLayout _windowLayout;
    private readonly UXFlyout _flyout;
    private readonly InAppNotificationView _view;
    /// <summary>
    /// Width and margins are WPF device-independent units.
    /// </summary>
    private const double NotificationWidth = 330d;
    private const double NotificationMargin = 28d;
    private const double NotificationOffset = 18d;

    /// <summary>
    /// Occurs when there is an error loading a resource within the notification view.
    /// </summary>
    public event EventHandler<Exception>? ResourceLoadError;

    /// <summary>
    /// Occurs when the close button is clicked.
    /// </summary>
    public event EventHandler? CloseButtonClicked;

    /// <summary>
    /// Initializes a new instance of the NotificationView class.
    /// </summary>
    /// <param name="windowLayout">The window layout to manage notifications within.</param>
    public NotificationView(
            IWindowLayout windowLayout)
    {
        // Both the layout and its Masthead are required, because the flyout is anchored to the
        // Masthead.
        _windowLayout = windowLayout ?? throw new ArgumentNullException(nameof(windowLayout));
        if (_windowLayout.Masthead == null)
        {
            throw new ArgumentNullException(nameof(windowLayout.Masthead));
        }
        _view = new InAppNotificationView();
        // Recomputing the position on every size change keeps the flyout aligned with the bottom
        // of the frame.
        _view.SizeChanged += (
                sender,
                args) => this.UpdatePosition();
        // The event is re-raised with this view as sender, so subscribers never see the inner
        // control.
        _view.ResourceLoadError += (
                sender,
                ex) => this.ResourceLoadError?.Invoke(
                this,
                ex);
        _view.CloseButtonClicked += (
                sender,
                e) => this.CloseButtonClicked?.Invoke(
                this,
                EventArgs.Empty);

        // AutoClose is false, so the flyout stays open until Hide is called.
        _flyout = new UXFlyout
        {
            PlacementTarget = _windowLayout.Masthead,
            Placement = PlacementArea.CenterRight,
            Width = NotificationWidth,
            HorizontalAlignment = HorizontalAlignment.Right,
            Focusable = true,
            AutoClose = false
        };

        // This static event keeps a reference to this instance until Dispose unsubscribes it.
        SystemEvents.DisplaySettingsChanged +=
                this.SystemEvents_DisplaySettingsChanged;
    }

    /// <summary>
    /// Sets the content of the notification view and adjusts the flyout height accordingly.
    /// </summary>
    /// <param name="content">The FrameworkElement content to be displayed in the notification.</param>
    public void SetContent(FrameworkElement content)
    {
        _view.Message = content ?? throw new ArgumentNullException(nameof(content));
        // The flyout height follows the border's MaxHeight. When the content is not a Border, the
        // height is left unchanged.
        if (_view.Content is Border border)
        {
            _flyout.Height = border.MaxHeight;
        }

        _flyout.Child = _view;
    }

    /// <summary>
    /// Shows the notification view.
    /// </summary>
    public void Show()
    {
        _flyout.IsOpen = true;
    }

    /// <summary>
    /// Hides the notification view.
    /// </summary>
    public void Hide()
    {
        _flyout.IsOpen = false;
    }

    /// <summary>
    /// Updates the position of the notification based on the window layout and content size.
    /// </summary>
    public void UpdatePosition()
    {
        // Nothing is moved until the frame exists. The next size or display change retries.
        if (_windowLayout.Frame == null)
        {
            return;
        }

        if (_view.Content is not Border border)
        {
            return;
        }

        // For example, a frame height of 800, plus the offset of 18, minus the margin of 28, minus
        // a MaxHeight of 200 gives a top margin of 590.
        double topMargin =
                _windowLayout.Frame.ActualHeight + NotificationOffset - NotificationMargin -
                border.MaxHeight;
        _flyout.Margin = new Thickness(0d, topMargin, NotificationMargin, 0d);
    }

    /// <summary>
    /// Disposes of the resources used by the NotificationView and unsubscribes from system events.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(
                true);
        // Called after the dispose step, so the finalizer is suppressed only once cleanup has run.
        GC.SuppressFinalize(
                this);
    }

    /// <summary>
    /// Disposes of the resources used by the NotificationView and optionally unsubscribes from system events.
    /// </summary>
    /// <param name="disposing">Indicates whether the method call comes from the Dispose method or the finalizer.</param>
    protected virtual void Dispose(
            bool disposing)
    {
        if (_disposedValue)
        {
            return;
        }

        if (disposing)
        {
            // The static subscription is removed only on explicit disposal, not from a finalizer.
            SystemEvents.DisplaySettingsChanged -=
                    this.SystemEvents_DisplaySettingsChanged;
        }

        _disposedValue = true;
    }

    /// <summary>
    /// Handles changes to display settings and updates the notification position accordingly.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void SystemEvents_DisplaySettingsChanged(
            object? sender,
            EventArgs e)
    {
        this.UpdatePosition();
    }
}
