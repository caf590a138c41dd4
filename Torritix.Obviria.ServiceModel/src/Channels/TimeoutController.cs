/*
 * Makes the base class's protected TimeoutAction public by hiding it with new, so callers can
 * attach the action that Execute runs on timeout.
 */
using System;

namespace Torritix.Obviria.ServiceModel.Channels;

internal sealed class TimeoutController : TimeoutControllerBase
{
    public TimeoutController(int timeoutMilliseconds)
        : base(timeoutMilliseconds)
    {
    }

    public TimeoutController(TimeSpan timeout)
        : base(timeout)
    {
    }

    public new TimeoutControllerBase TimeoutAction(Action action) => base.TimeoutAction(action);
}
