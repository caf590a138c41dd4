/*
 * Runs a delegate with a CancellationToken that cancels once the configured timeout elapses, and
 * at that moment runs the action set through TimeoutAction, if there is one. The delegate itself
 * is not stopped; it must watch the token. The registration and the token source are disposed when
 * the delegate returns or throws, so the action is triggered only while Execute is running.
 */
using Torritix.Obviria.FrameworkCore;
using System;
using System.Threading;

namespace Torritix.Obviria.ServiceModel.Channels;

internal class TimeoutControllerBase
{
    private readonly TimeSpan _Timeout;

    private Action? _TimeoutAction;

    protected TimeoutControllerBase(int timeoutMilliseconds)
        : this(TimeSpan.FromMilliseconds(timeoutMilliseconds))
    {
    }

    protected TimeoutControllerBase(TimeSpan timeout)
    {
        _Timeout = timeout;
    }

    protected TimeoutControllerBase TimeoutAction(Action action)
    {
        _TimeoutAction = action;

        return this;
    }

    public void Execute(Action<CancellationToken> action)
    {
        // TimeSpan.MaxValue means no timeout: it is beyond what the CancellationTokenSource
        // constructor accepts, so a source without a timer is created instead.
        using var cancellationTokenSource =
            _Timeout == TimeSpan.MaxValue ? new() : new CancellationTokenSource(_Timeout);

        var cancellationToken = cancellationTokenSource.Token;
        using (_TimeoutAction == null ? Disposable.Empty : cancellationToken.Register(_TimeoutAction))
        {
            action(cancellationToken);
        }
    }

    public TResult Execute<TResult>(Func<CancellationToken, TResult> action)
    {
        using var cancellationTokenSource =
            _Timeout == TimeSpan.MaxValue ? new() : new CancellationTokenSource(_Timeout);

        var cancellationToken = cancellationTokenSource.Token;
        using (_TimeoutAction == null ? Disposable.Empty : cancellationToken.Register(_TimeoutAction))
        {
            return action(cancellationToken);
        }
    }
}
