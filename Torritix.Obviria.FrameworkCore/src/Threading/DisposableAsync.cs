/*
 * Extension methods that run an action on an IDisposableAsync object and then await its
 * DisposeAsync, like an asynchronous using block. Disposal is in finally, so it also runs when the
 * action throws, and that exception propagates after disposal completes.
 */
using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public static class DisposableAsync
    {
        public static async Task UsingAsync<T>(this T objThis, Action<T> fnAction)
            where T : IDisposableAsync
        {
            try
            {
                fnAction(objThis);
            }
            finally
            {
                if (objThis != null)
                {
                    await objThis.DisposeAsync();
                }
            }
        }

        //--------------------------------------------------------------------------------

        public static async Task UsingAsync<T>(this T objThis, Func<T, Task> fnActionAsync)
            where T : IDisposableAsync
        {
            try
            {
                await fnActionAsync(objThis);
            }
            finally
            {
                if (objThis != null)
                {
                    await objThis.DisposeAsync();
                }
            }
        }
    }
}
