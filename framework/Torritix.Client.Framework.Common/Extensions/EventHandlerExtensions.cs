using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Common.Extensions
{
    /// <summary>
    /// Raises an event on the thread pool, one task per subscriber, so the raiser never waits for a handler
    /// and a throwing handler neither stops the others nor reaches the raiser (it is logged).
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void AsyncFireAndForget(this EventHandler handler, object sender, EventArgs args,
                                              CancellationToken cancellationToken = default, ILog log = null)
        {
            FireAll(handler, d => ((EventHandler)d)(sender, args), cancellationToken, log);
        }

        public static void AsyncFireAndForget<TArgs>(this EventHandler<TArgs> handler, object sender, TArgs args,
                                                     CancellationToken cancellationToken = default, ILog log = null)
        {
            FireAll(handler, d => ((EventHandler<TArgs>)d)(sender, args), cancellationToken, log);
        }

        private static void FireAll(Delegate handler, Action<Delegate> invoke, CancellationToken cancellationToken, ILog log)
        {
            if (handler == null)
            {
                return;
            }

            foreach (Delegate subscriber in handler.GetInvocationList())
            {
                Task.Run(() =>
                {
                    try
                    {
                        invoke(subscriber);
                    }
                    catch (Exception ex)
                    {
                        log?.Error(ex, $"Event handler {subscriber.Method.Name} failed");
                    }
                }, cancellationToken);
            }
        }
    }
}
