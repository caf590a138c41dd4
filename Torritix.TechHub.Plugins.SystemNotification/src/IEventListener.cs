/*
 * Declares a disposable listener that runs synchronously or asynchronously, stops, and takes
 * cache-size and delay settings.
 */
using System;
using System.Threading.Tasks;

namespace Torritix.TechHub.Plugins.SystemNotification;

public interface IEventListener : IDisposable
{
    void Run();
    Task RunAsync();
    void Stop();
    
    void SetMaximumNumberOfCachedEvent(uint maxNumber);

    void SetDelayInterval(TimeSpan delayInterval);
}
