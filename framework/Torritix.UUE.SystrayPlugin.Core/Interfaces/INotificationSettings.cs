namespace Torritix.UUE.SystrayPlugin.Core.Interfaces
{
    public interface INotificationSettings
    {
        System.Drawing.Rectangle GetScreenBounds();
    }
}
