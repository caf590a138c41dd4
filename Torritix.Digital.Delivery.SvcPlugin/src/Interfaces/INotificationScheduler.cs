namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public interface INotificationScheduler
    {
        double IntervalInMinutes { get; }
    }
}
