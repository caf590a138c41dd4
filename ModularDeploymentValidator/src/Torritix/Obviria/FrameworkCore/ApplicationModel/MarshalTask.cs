/*
 * Carries awaitable calls across an application domain boundary. On the calling side,
 * CallProxyAsync creates a TaskBridge and passes it to an action that invokes the remote side,
 * wrapping the caller's token in a CancellationTokenBridge in the cancellable overloads, and
 * returns the bridge's Task. The remote side hands the bridge to CallActualAsync, which runs the
 * real work and completes the bridge with its result, fault or cancellation. The three bridge
 * classes wrap a token, a registration and a token source as MarshalByRefObject types so each can
 * be used by reference from the other domain.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    public static class MarshalTask
    {
        /// <summary>
        /// The action runs synchronously; an exception it throws leaves this method before any task
        /// is returned, and the returned task finishes only when the other side sets the bridge.
        /// </summary>
        public static Task CallProxyAsync(Action<TaskBridge> action)
        {
            var bridge = new TaskBridge();
            action(bridge);

            return bridge.Task;
        }

        public static Task<T> CallProxyAsync<T>(Action<TaskBridge<T>> action)
        {
            var bridge = new TaskBridge<T>();
            action(bridge);

            return bridge.Task;
        }

        /// <summary>
        /// The caller's token stays in this domain; only a by-reference bridge to it is given to
        /// the action.
        /// </summary>
        public static Task CallProxyAsync(CancellationToken cancellationToken, Action<TaskBridge, CancellationTokenBridge> action)
        {
            var bridge = new TaskBridge();
            action(bridge, new CancellationTokenBridge(cancellationToken));

            return bridge.Task;
        }

        public static Task<T> CallProxyAsync<T>(CancellationToken cancellationToken, Action<TaskBridge<T>, CancellationTokenBridge> action)
        {
            var bridge = new TaskBridge<T>();
            action(bridge, new CancellationTokenBridge(cancellationToken));

            return bridge.Task;
        }

        /// <summary>
        /// If the action throws before returning a task, the exception propagates to the caller and
        /// the bridge is never completed.
        /// </summary>
        public static void CallActualAsync(TaskBridge taskBridge, Func<Task> action)
        {
            //
            // Pumping 
            //
            var task = action();
            task.ContinueWith(
                t =>
                {
                    // Fault is checked before cancellation; the bridge receives the task's
                    // AggregateException rather than its inner exception.
                    if (t.IsFaulted)
                    {
                        taskBridge.SetException(t.Exception);
                        return;
                    }

                    if (t.IsCanceled)
                    {
                        taskBridge.SetCanceled();
                        return;
                    }

                    taskBridge.SetRunToCompletion();
                }
                // Intentionally not passing cancellation token since we don't want the continue to ever be skipped
                // Intentionally not passing a scheduler since it only matters for UI/screenreader apps which is not the case for task bridge
            );
        }

        public static void CallActualAsync<T>(TaskBridge<T> taskBridge, Func<Task<T>> action)
        {
            //
            // Pumping 
            //
            var task = action();
            task.ContinueWith(
                t =>
                {
                    if (t.IsFaulted)
                    {
                        taskBridge.SetException(t.Exception);
                        return;
                    }

                    if (t.IsCanceled)
                    {
                        taskBridge.SetCanceled();
                        return;
                    }

                    // Reached only when the task neither faulted nor was canceled, so reading
                    // Result does not throw.
                    taskBridge.SetResult(t.Result);
                }
                // Intentionally not passing cancellation token since we don't want the continue to ever be skipped
                // Intentionally not passing a scheduler since it only matters for UI/screenreader apps which is not the case for task bridge
            );
        }

        /// <summary>
        /// The caller's token cannot be used directly here, so a local source is created and its
        /// Cancel is registered on the caller's token through the bridges. Cancelling on the
        /// calling side then cancels the token passed to the action. Unlike the continuation
        /// overloads, await rethrows the first inner exception, so the bridge gets it unwrapped.
        /// </summary>
        public static async void CallActualAsync(TaskBridge taskBridge, CancellationTokenBridge cancellationTokenBridge, Func<CancellationToken, Task> cancellableAction)
        {
            // Disposal runs in reverse order, so the registration is removed before the source it
            // would cancel is disposed. If the caller's token is already canceled, Register runs
            // the callback at once and the action starts with a canceled token.
            using (var cancellation = new CancellationTokenSource())
            using (cancellationTokenBridge.Register(new CancellationTokenSourceBridge(cancellation)))
            {
                try
                {
                    //
                    // Pumping 
                    //
                    await cancellableAction(cancellation.Token).ConfigureAwait(false);

                    taskBridge.SetRunToCompletion();
                }
                catch (OperationCanceledException)
                {
                    // Any OperationCanceledException, including one not tied to this token, is
                    // reported as cancellation.
                    taskBridge.SetCanceled();
                }
                // ReSharper disable once RedundantCatchClause
                // ReSharper disable once CatchAllClause
                catch (Exception exception)
                {
                    taskBridge.SetException(exception);
                }
            }
        }

        public static async void CallActualAsync<T>(TaskBridge<T> taskBridge, CancellationTokenBridge cancellationTokenBridge, Func<CancellationToken, Task<T>> cancellableAction)
        {
            using (var cancellation = new CancellationTokenSource())
            using (cancellationTokenBridge.Register(new CancellationTokenSourceBridge(cancellation)))
            {
                try
                {
                    //
                    // Pumping 
                    //
                    taskBridge.SetResult(await cancellableAction(cancellation.Token).ConfigureAwait(false));
                }
                catch (OperationCanceledException)
                {
                    taskBridge.SetCanceled();
                }
                // ReSharper disable once RedundantCatchClause
                // ReSharper disable once CatchAllClause
                catch (Exception exception)
                {
                    taskBridge.SetException(exception);
                }
            }
        }
    }

    /// <summary>
    /// Gives another domain by-reference access to a token that stays in this domain. Register
    /// hooks a remote source's Cancel onto it and returns a registration bridge that undoes the
    /// hook.
    /// </summary>
    public sealed class CancellationTokenBridge : MarshalByRefObject
    {
        private readonly CancellationToken _CancellationToken;

        public bool IsCancellationRequested => _CancellationToken.IsCancellationRequested;

        public bool CanBeCanceled => _CancellationToken.CanBeCanceled;

        public CancellationTokenBridge(CancellationToken cancellationToken)
        {
            _CancellationToken = cancellationToken;
        }

        /// <summary>
        /// On cancellation the callback runs in this domain and calls Cancel through the source
        /// bridge.
        /// </summary>
        public CancellationTokenRegistrationBridge Register(CancellationTokenSourceBridge cancellationBridge)
        {
            return new CancellationTokenRegistrationBridge(_CancellationToken.Register(cancellationBridge.Cancel));
        }

        public void ThrowIfCancellationRequested()
        {
            _CancellationToken.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// Dispose removes the cancellation callback the registration represents.
    /// </summary>
    public sealed class CancellationTokenRegistrationBridge : MarshalByRefObject, IDisposable
    {
        private readonly CancellationTokenRegistration _CancellationTokenRegistration;

        public CancellationTokenRegistrationBridge(CancellationTokenRegistration cancellationTokenRegistration)
        {
            _CancellationTokenRegistration = cancellationTokenRegistration;
        }

        public void Dispose()
        {
            _CancellationTokenRegistration.Dispose();
        }
    }

    /// <summary>
    /// Lets the domain holding a caller's token cancel a source that lives in another domain.
    /// </summary>
    public sealed class CancellationTokenSourceBridge : MarshalByRefObject
    {
        private readonly CancellationTokenSource _Cancellation;

        public bool IsCancellationRequested => _Cancellation.IsCancellationRequested;

        public CancellationTokenSourceBridge(CancellationTokenSource cancellation)
        {
            _Cancellation = cancellation;
        }

        public void Cancel()
        {
            _Cancellation.Cancel();
        }

        public void Cancel(bool throwOnFirstException)
        {
            _Cancellation.Cancel(throwOnFirstException);
        }

        public void CancelAfter(TimeSpan delay)
        {
            _Cancellation.CancelAfter(delay);
        }

        public void CancelAfter(int millisecondsDelay)
        {
            _Cancellation.CancelAfter(millisecondsDelay);
        }
    }
}
