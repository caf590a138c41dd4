/*
 * Contract for a disposable notification view: set content, show, hide, reposition, plus events
 * for resource-load failures and close clicks.
 */
using System.Windows;

namespace BELVEDOR.ThickClient.CorePlugins
{
    internal interface INotificationView : IDisposable
    {
        void SetContent(FrameworkElement content);
        void Show();
        void Hide();
        void UpdatePosition();

        event EventHandler<Exception> ResourceLoadError;

        event EventHandler CloseButtonClicked;
    }
}
