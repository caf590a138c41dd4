using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    // This class makes it easier to handle Task objects.
    public static class TaskEx
    {
        /// <summary>
        /// Starts signaled so WaitAll returns at once when no background task was ever registered
        /// through Sustain.
        /// </summary>
        private static readonly ManualResetEvent _AllCompleteEvent = new(true);
        /// <summary>
        /// Count of tasks handed to Sustain that have not finished yet; changed only with
        /// Interlocked so the event flips exactly on the 0 to 1 and 1 to 0 transitions.
        /// </summary>
        private static int _RunningTaskCount;
        private static Task _CompletedTask;
        private static Task _CancelledTask;
        public static Task CompletedTask
        {
            get
            {
                // Created lazily on first read; two threads reading at once may each build a task,
                // and either one is a finished task, so callers see no difference.
                if (_CompletedTask == null)
                {
                    // RunSynchronously runs the empty body on the calling thread, so the task is
                    // already RanToCompletion when returned.
                    _CompletedTask = new Task(() => { });
                    _CompletedTask.RunSynchronously();
                }

                return _CompletedTask;
            }
        }

        public static Task CancelledTask
        {
            get
            {
                if (_CancelledTask == null)
                {
                    // Built from an already cancelled token, so the task is in the Canceled state
                    // and callers observe a cancellation rather than a fault.
                    _CancelledTask = Task.FromCanceled(new CancellationToken(true));
                }

                return _CancelledTask;
            }
        }
        /// <summary>
        /// Asynchronously creates a Task with an event, allowing Event to be Task-friendly through traditional
        /// async mechanisms.
        /// </summary>
        /// <typeparam name="THandler">Event handler to be converted.</typeparam>
        /// <typeparam name="TArgs">Type of arguments to event.</typeparam>
        /// <param name="fnConvert">Callback that converts event handling to Task-based mechanism.</param>
        /// <param name="fnAddHandler">Callback that adds a new event handler (convert the result with fnConvert).</param>
        /// <param name="fnRemoveHandler">Callback that removes an event handler (convert the result with fnConvert).</param>
        /// <returns>A task that resolves with the event args on next event.</returns>
        public static Task<TArgs> FromEvent<THandler, TArgs>(Func<EventHandler<TArgs>, THandler> fnConvert, Action<THandler> fnAddHandler, Action<THandler> fnRemoveHandler)
        {
            return FromEvent<THandler, TArgs>(fnConvert, fnAddHandler, fnRemoveHandler, CancellationToken.None);
        }

        /// <summary>
        /// Asynchronously creates a Task with an event, allowing Event to be Task-friendly through traditional
        /// async mechanisms.
        /// </summary>
        /// <typeparam name="THandler">Event handler to be converted.</typeparam>
        /// <typeparam name="TArgs">Type of arguments to event.</typeparam>
        /// <param name="fnConvert">Callback that converts event handling to Task-based mechanism.</param>
        /// <param name="fnAddHandler">Callback that adds a new event handler (convert the result with fnConvert).</param>
        /// <param name="fnRemoveHandler">Callback that removes an event handler (convert the result with fnConvert).</param>
        /// <param name="cancellationToken">Cancellation token that can be triggered to cancel a pending event handling task.</param>
        /// <returns>A task that resolves with the event args on next event.</returns>
        public static async Task<TArgs> FromEvent<THandler, TArgs>(Func<EventHandler<TArgs>, THandler> fnConvert, Action<THandler> fnAddHandler, Action<THandler> fnRemoveHandler, CancellationToken cancellationToken)
        {
            var objCompletion = new TaskCompletionSource<TArgs>();
            // The converted handler is the exact delegate passed to both add and remove, so the
            // same instance is unsubscribed later.
            var fnHandler = fnConvert((lsender, le) =>
            {
                try
                {
                    // TrySetResult keeps later raises of the event from throwing once the first
                    // one has completed the task.
                    objCompletion.TrySetResult(le);
                }
                catch (Exception exp)
                {
                    objCompletion.TrySetException(exp);
                }
            });

            // The registration is disposed when the block exits, so a token cancelled after the
            // event has fired no longer touches the completion source.
            using (cancellationToken.Register(() => objCompletion.TrySetCanceled()))
            {
                fnAddHandler(fnHandler);
                // If cancellation wins, this await throws and the remove call below is skipped,
                // leaving the handler attached to the event.
                await objCompletion.Task;
                fnRemoveHandler(fnHandler);
                // The task has already finished here, so Result returns without blocking.
                return objCompletion.Task.Result;
            }
        }
        /// <summary>
        /// Asynchronously creates a Task with an event with a standard event signature, i.e. the argument
        /// with the name sender object of type object and the name e object of type TArgs, allowing 
        /// Event to be Task-friendly through traditional async mechanisms.
        /// </summary>
        /// <typeparam name="TArgs">Type of arguments to event.</typeparam>
        /// <param name="fnAddHandler">Callback that adds a new event handler (convert the result with fnConvert).</param>
        /// <param name="fnRemoveHandler">Callback that removes an event handler (convert the result with fnConvert).</param>
        /// <returns>A task that resolves with the event args on next event.</returns>
        public static Task<TArgs> FromEvent<TArgs>(Action<EventHandler> fnAddHandler, Action<EventHandler> fnRemoveHandler) where TArgs : EventArgs
        {
            return FromEvent<TArgs>(fnAddHandler, fnRemoveHandler, CancellationToken.None);
        }

        /// <summary>
        /// Asynchronously creates a Task with an event with a standard event signature, i.e. the argument
        /// with the name sender object of type object and the name e object of type TArgs, allowing 
        /// Event to be Task-friendly through traditional async mechanisms.
        /// </summary>
        /// <typeparam name="TArgs">Type of arguments to event.</typeparam>
        /// <param name="fnAddHandler">Callback that adds a new event handler (convert the result with fnConvert).</param>
        /// <param name="fnRemoveHandler">Callback that removes an event handler (convert the result with fnConvert).</param>
        /// <param name="cancellationToken">Cancellation token that can be triggered to cancel a pending event handling task.</param>
        /// <returns>A task that resolves with the event args on next event.</returns>
        public static async Task<TArgs> FromEvent<TArgs>(Action<EventHandler> fnAddHandler, Action<EventHandler> fnRemoveHandler, CancellationToken cancellationToken) where TArgs : EventArgs
        {
            var objCompletion = new TaskCompletionSource<TArgs>();
            // A local function is used so one delegate identity is produced for both the add and
            // remove calls.
            void fnHandler(object lsender, EventArgs le)
            {
                try
                {
                    // The cast runs inside the try so an event raised with args of another type
                    // faults the task instead of throwing into the event source.
                    objCompletion.TrySetResult((TArgs)le);
                }
                catch (Exception exp)
                {
                    objCompletion.TrySetException(exp);
                }
            }

            using (cancellationToken.Register(() => objCompletion.TrySetCanceled()))
            {
                fnAddHandler(fnHandler);
                // As in the other overloads, a cancelled token makes this await throw before the
                // handler is removed.
                await objCompletion.Task;
                fnRemoveHandler(fnHandler);
                return objCompletion.Task.Result;
            }
        }
        /// <summary>
        /// Asynchronously creates a Task with an event with a standard event signature using EventHandler&lt;T&gt;, 
        /// i.e. the argument list contains the sender object and the T object type of TArg, allowing Event 
        /// to be Task-friendly through traditional async mechanisms.
        /// </summary>
        /// <typeparam name="TArgs">Type of arguments to event.</typeparam>
        /// <param name="fnAddHandler">Callback that adds a new event handler (convert the result with fnConvert).</param>
        /// <param name="fnRemoveHandler">Callback that removes an event handler (convert the result with fnConvert).</param>
        /// <returns>A task that resolves with the event args on next event.</returns>
        public static Task<TArgs> FromEvent<TArgs>(Action<EventHandler<TArgs>> fnAddHandler, Action<EventHandler<TArgs>> fnRemoveHandler) where TArgs : EventArgs
        {
            return FromEvent(fnAddHandler, fnRemoveHandler, CancellationToken.None);
        }

        /// <summary>
        /// Asynchronously creates a Task with an event with a standard event signature, i.e. the argument
        /// with the name sender object of type object and the name e object of type TArgs, allowing 
        /// Event to be Task-friendly through traditional async mechanisms.
        /// </summary>
        /// <typeparam name="TArgs">Type of arguments to event.</typeparam>
        /// <param name="fnAddHandler">Callback that adds a new event handler (convert the result with fnConvert).</param>
        /// <param name="fnRemoveHandler">Callback that removes an event handler (convert the result with fnConvert).</param>
        /// <param name="cancellationToken">Cancellation token that can be triggered to cancel a pending event handling task.</param>
        /// <returns>A task that resolves with the event args on next event.</returns>
        public static async Task<TArgs> FromEvent<TArgs>(Action<EventHandler<TArgs>> fnAddHandler, Action<EventHandler<TArgs>> fnRemoveHandler, CancellationToken cancellationToken) where TArgs : EventArgs
        {
            var objCompletion = new TaskCompletionSource<TArgs>();
            // Matches EventHandler<TArgs> directly, so no conversion callback is needed.
            void fnHandler(object lsender, TArgs le)
            {
                try
                {
                    objCompletion.TrySetResult(le);
                }
                catch (Exception exp)
                {
                    objCompletion.TrySetException(exp);
                }
            };

            using (cancellationToken.Register(() => objCompletion.TrySetCanceled()))
            {
                fnAddHandler(fnHandler);
                // A cancelled token makes this await throw and the handler stays subscribed.
                await objCompletion.Task;
                fnRemoveHandler(fnHandler);
                return objCompletion.Task.Result;
            }
        }
        /// <summary>
        /// Invvoke a Task to perform an asynchronous operaion.
        /// </summary>
        public static IAsyncResult Begin(Action<object> fnAction, AsyncCallback callback, object state)
        {
            // The task itself serves as the IAsyncResult, carrying state as its AsyncState.
            var objTask = Task.Factory.StartNew(fnAction, state);
            if (callback != null)
            {
                // The callback receives the started task so it can pass it to End.
                objTask.ContinueWith(task => callback(objTask));
            }

            return objTask;
        }
        /// <summary>
        /// Invvoke a Task to perform an asynchronous operaion.
        /// </summary>
        public static IAsyncResult Begin<T>(Func<object, T> fnAction, AsyncCallback callback, object state)
        {
            // The returned task is a Task<T>, which End<T> casts back to read the result.
            var objTask = Task.Factory.StartNew<T>(fnAction, state);
            if (callback != null)
            {
                objTask.ContinueWith(task => callback(objTask));
            }

            return objTask;
        }
        /// <summary>
        /// Wait for a Task to complete.
        /// </summary>
        public static void End(IAsyncResult result)
        {
            ((Task)result).WaitSimple();
        }
        /// <summary>
        /// Wait for a Task to complete and get its result.
        /// </summary>
        public static T End<T>(IAsyncResult result)
        {
            // Throws InvalidCastException if the IAsyncResult did not come from Begin<T> with the
            // same T.
            return ((Task<T>)result).GetSimpleResult();
        }

        /// <summary>
        /// Kick off a task for background work that doesn't require notification upon completion.
        /// </summary>
        /// <param name="objTask">Task to be started.</param>
        [Obsolete("Use Sustain extension method instead")]
        public static void GoOn(Task objTask)
        {
            // Same bookkeeping as Sustain; both end in _GoOn.
            _GoOn(objTask);
        }
        /// <summary>
        /// Kick off a task for background work that doesn't require notification upon completion.
        /// </summary>
        /// <param name="objThis">Task to be started.</param>
        public static void Sustain(this Task objThis)
        {
            // Registers the task with the pending count that WaitAll waits on; the task must
            // already be running or scheduled, since nothing here starts it.
            _GoOn(objThis);
        }
        /// <summary>
        /// Wait for all tasks to complete. This will return immediately if there are no pending tasks.
        /// </summary>
        public static void WaitAll()
        {
            // Blocks the calling thread until every task passed to Sustain has finished, in any
            // final state.
            _AllCompleteEvent.WaitOne();
        }
        /// <summary>
        /// Provides a Task that completes either after the input task completes or the given cancellation token 
        /// has cancelled and the intervening grace period completes.
        /// </summary>
        /// <param name="objTask">Task that may be cancelled.</param>
        /// <param name="sCancellationToken">Cancellation token triggered to interrupt task.</param>
        /// <param name="sGracePeriod">Period of time between cancellation token and TaskCanceledException generation.</param>
        /// <returns>Task that completes when input task completes or cancellation token has triggered and there
        /// is a timeout.</returns>
        public static async Task AsCancellable(this Task objTask, CancellationToken sCancellationToken, TimeSpan sGracePeriod)
        {
            var objCompletion = new TaskCompletionSource<bool>();
            // On cancellation the grace period starts, and only after it ends does the completion
            // source fire; with a zero grace period the race is lost almost at once.
            using (sCancellationToken.Register((completion) => { Task.Delay(sGracePeriod).ContinueWith(task => ((TaskCompletionSource<bool>)completion).TrySetResult(true)); }, objCompletion))
            {
                var objWork = objTask;
                // WhenAny never throws, so a faulted input task reaches the await further on
                // rather than failing here.
                if (objWork != await Task.WhenAny(objTask, objCompletion.Task).ConfigureAwait(false))
                {
                    // The abandoned task is tracked through Sustain so WaitAll still waits for it
                    // after the caller has moved on.
                    objTask.Sustain();
                    throw new OperationCanceledException(sCancellationToken);
                }
            }

            await objTask;
        }
        /// <summary>
        /// Provides a Task that completes either after the input task completes or the given cancellation token 
        /// has cancelled and the intervening grace period completes.
        /// </summary>
        /// <param name="objTask">Task that may be cancelled.</param>
        /// <param name="sCancellationToken">Cancellation token triggered to interrupt task.</param>
        /// <param name="sGracePeriod">Period of time between cancellation token and TaskCanceledException generation.</param>
        /// <returns>Task that completes when input task completes or cancellation token has triggered and there
        /// is a timeout.</returns>
        public static async Task<T> AsCancellable<T>(this Task<T> objTask, CancellationToken sCancellationToken, TimeSpan sGracePeriod)
        {
            var objCompletion = new TaskCompletionSource<bool>();
            // The delay starts only when the token is cancelled; an already cancelled token runs
            // this callback during Register itself.
            using (sCancellationToken.Register((completion) => { Task.Delay(sGracePeriod).ContinueWith(task => ((TaskCompletionSource<bool>)completion).TrySetResult(true)); }, objCompletion))
            {
                var objWork = objTask;
                if (objWork != await Task.WhenAny(objTask, objCompletion.Task).ConfigureAwait(false))
                {
                    // The input keeps running in the background and is tracked so WaitAll covers
                    // it.
                    objTask.Sustain();
                    throw new OperationCanceledException(sCancellationToken);
                }
            }

            // Rethrows the input task's exception, if any, or returns its result.
            return await objTask;
        }
        /// <summary>
        /// Wait for a Task to finish and rethrows an uderlying exception.
        /// </summary>
        public static void WaitSimple(this Task objTask)
        {
            objTask.WaitSimple(task => task.Wait());
        }
        /// <summary>
        /// Wait for a Task to finish with a cancellation token and rethrows an Exception.
        /// </summary>
        public static void WaitSimple(this Task objTask, CancellationToken cancellationToken)
        {
            objTask.WaitSimple(task => task.Wait(cancellationToken));
        }
        /// <summary>
        /// Wait for a Task to finish with an infinite or a maximum time expressed in milliseconds value
        /// and throws an Exception if it to occur.
        /// </summary>
        public static void WaitSimple(this Task objTask, int millisecondsTimeout)
        {
            objTask.WaitSimple(task => { if (!task.Wait(millisecondsTimeout)) throw new TimeoutException(); });
        }
        /// <summary>
        /// Wait for a Task to finish with an infinite or a maximum time expressed in milliseconds value
        /// and a cancellation token and throws an Exception if it to occur.
        /// </summary>
        public static void WaitSimple(this Task objTask, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            objTask.WaitSimple(task => { if (!task.Wait(millisecondsTimeout, cancellationToken)) throw new TimeoutException(); });
        }
        /// <summary>
        /// Wait for a Task to finish with a maximum time expressed as a TimeSpan value 
        /// and throws an Exception if it to occur.
        /// </summary>
        public static void WaitSimple(this Task objTask, TimeSpan timeout)
        {
            objTask.WaitSimple(task => { if (!task.Wait(timeout)) throw new TimeoutException(); });
        }

        /// <summary>
        /// Wait for a Task to finish and gets the result of the operation. This method will throw an 
        /// exception if the underlying task has.
        /// </summary>
        public static T GetSimpleResult<T>(this Task<T> objTask)
        {
            // The continuation copies the outcome into these locals before Wait returns, so no
            // locking is needed.
            var result = default(T);
            Exception exception = null;
            objTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    // Flatten merges nested AggregateExceptions, so the first real exception is
                    // rethrown instead of a wrapper.
                    exception = task.Exception.Flatten().InnerException;
                }
                else if (task.IsCanceled)
                {
                    // A fresh exception is created because a cancelled task has no exception
                    // object to pass on.
                    exception = new OperationCanceledException();
                }
                else
                {
                    result = task.Result;
                }
            }, TaskContinuationOptions.ExecuteSynchronously).Wait();

            if (exception != null)
            {
                // Rethrowing this way resets the exception's stack trace to this point.
                throw exception;
            }

            return result;
        }
        /// <summary>
        /// The caller's wait runs on the continuation, which never faults, so a timeout makes fnWait
        /// end without error and no exception is thrown unless fnWait checks the wait's result.
        /// </summary>
        private static void WaitSimple(this Task objTask, Action<Task> fnWait)
        {
            Exception exception = null;
            var newTask = objTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    exception = task.Exception.Flatten().InnerException;
                }
                else if (task.IsCanceled)
                {
                    exception = new OperationCanceledException();
                }
            }, TaskContinuationOptions.ExecuteSynchronously);

            // A timed wait that runs out returns false without throwing, leaving exception null,
            // so a timeout returns silently unless fnWait checks that result.
            fnWait(newTask);
            if (exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Kick off a task for background work that doesn't require notification upon completion.
        /// </summary>
        /// <param name="objTask">Task to start.</param>
        private static void _GoOn(Task objTask)
        {
            // Only the caller that moves the count from 0 to 1 resets the event, so WaitAll blocks
            // while any task is still pending.
            if (Interlocked.Increment(ref _RunningTaskCount) == 1)
            {
                _AllCompleteEvent.Reset();
            }

            objTask.ContinueWith(task =>
            {
                // The continuation runs on every outcome, so faulted and cancelled tasks also
                // lower the count.
                if (Interlocked.Decrement(ref _RunningTaskCount) == 0)
                {
                    _AllCompleteEvent.Set();
                }
            }, TaskContinuationOptions.ExecuteSynchronously);

            // Runs only when the task faults, which marks its exception as observed.
            objTask.ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
