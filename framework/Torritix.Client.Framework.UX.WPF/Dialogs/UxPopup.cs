using System;
using System.Windows;

namespace Torritix.Client.Framework.UX.WPF.Dialogs.WPF
{
    /// <summary>
    /// Where on the work area a popup opens.
    /// </summary>
    public enum PopupMode
    {
        BottomRight,
        BottomLeft,
        Center
    }

    /// <summary>
    /// A popup window of the console: <see cref="UserClosed"/> tells a close by the user (close button) from a close
    /// by its timeout or the code.
    /// </summary>
    public interface IUXPopup
    {
        string Tag { get; set; }

        bool UserClosed { get; }

        event EventHandler Closed;

        void Show();

        void Close();
    }

    /// <summary>
    /// Creates the console's popups.
    /// </summary>
    public interface IPopupMgr
    {
        IUXPopup AddPopup(PopupMode popupMode, string title, UIElement content, bool showCloseButton, bool stayOpen, int timeoutSeconds);
    }

    /// <inheritdoc cref="IPopupMgr"/>
    public class PopupMgr : IPopupMgr
    {
        public IUXPopup AddPopup(PopupMode popupMode, string title, UIElement content, bool showCloseButton, bool stayOpen, int timeoutSeconds)
            => new UxPopup(popupMode, title, content, showCloseButton, stayOpen, timeoutSeconds);
    }

    /// <summary>
    /// A borderless topmost window holding the content, placed by its <see cref="PopupMode"/>; closes itself after the
    /// timeout unless it stays open.
    /// </summary>
    public class UxPopup : Window, IUXPopup
    {
        private readonly PopupMode _popupMode;
        private readonly System.Windows.Threading.DispatcherTimer _timer;

        public UxPopup(PopupMode popupMode, string title, UIElement content, bool showCloseButton, bool stayOpen, int timeoutSeconds)
        {
            _popupMode = popupMode;
            Title = title;
            Topmost = true;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = showCloseButton ? WindowStyle.ToolWindow : WindowStyle.None;
            Content = content;
            if (!stayOpen)
            {
                _timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(timeoutSeconds) };
                _timer.Tick += (s, e) => { _timer.Stop(); ((IUXPopup)this).Close(); };
                ContentRendered += (s, e) => _timer.Start();
            }

            Loaded += (s, e) => Place();
            Closing += (s, e) => UserClosed = !_closingByCode;
        }

        private bool _closingByCode;

        string IUXPopup.Tag
        {
            get => Tag as string;
            set => Tag = value;
        }

        public bool UserClosed { get; private set; }

        /// <summary>
        /// The header icon, drawn as the window's icon.
        /// </summary>
        public System.Windows.Media.Geometry HeaderIcon
        {
            get => (Icon as System.Windows.Media.DrawingImage)?.Drawing is System.Windows.Media.GeometryDrawing d ? d.Geometry : null;
            set => Icon = value == null ? null : new System.Windows.Media.DrawingImage(new System.Windows.Media.GeometryDrawing(System.Windows.Media.Brushes.Black, null, value));
        }

        void IUXPopup.Close()
        {
            _closingByCode = true;
            Close();
        }

        private void Place()
        {
            var area = SystemParameters.WorkArea;
            Top = _popupMode == PopupMode.Center ? area.Top + (area.Height - ActualHeight) / 2 : area.Bottom - ActualHeight;
            Left = _popupMode == PopupMode.Center ? area.Left + (area.Width - ActualWidth) / 2
                : _popupMode == PopupMode.BottomLeft ? area.Left : area.Right - ActualWidth;
        }
    }
}
