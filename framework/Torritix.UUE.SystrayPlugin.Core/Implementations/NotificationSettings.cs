using System.Drawing;
using System.Windows.Forms;
using Torritix.UUE.SystrayPlugin.Core.Interfaces;

namespace Torritix.UUE.SystrayPlugin.Core.Implementations
{
    public class NotificationSettings : INotificationSettings
    {
        public Rectangle GetScreenBounds() => Screen.PrimaryScreen.Bounds;
    }
}
