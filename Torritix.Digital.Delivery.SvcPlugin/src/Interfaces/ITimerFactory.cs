/*
 * Factory that returns an ITimer built for a given interval.
 */
namespace Torritix.Digital.Delivery.SvcPlugin.Interfaces
{
    public interface ITimerFactory
    {
        ITimer GetTimer(double interval);
    }
}
