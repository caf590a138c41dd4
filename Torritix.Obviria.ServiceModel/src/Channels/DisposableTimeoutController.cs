/*
 * Ties a timeout to an IDisposable: if the timeout elapses while Execute is running, the object is
 * disposed.
 */
using System;

namespace Torritix.Obviria.ServiceModel.Channels;

internal sealed class DisposableTimeoutController : TimeoutControllerBase
{
    public DisposableTimeoutController(IDisposable disposable, TimeSpan timeout)
        : base(timeout)
    {
        TimeoutAction(disposable.Dispose);
    }
}
