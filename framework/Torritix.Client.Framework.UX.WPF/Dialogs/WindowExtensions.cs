using System.Windows;

namespace Torritix.Client.Framework.UX.WPF
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Shows the window, restores it when minimized and brings it to the foreground; tells whether it was activated.
        /// </summary>
        public static bool ShowAndActivate(this Window window)
        {
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            return window.Activate();
        }
    }
}
