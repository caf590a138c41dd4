/*
 * Lets a fixed number of participants await one another in repeated rounds. Each SignalAsync call
 * decrements _RemainingParticipantCount under _SignalSync. The call that brings it to zero resets
 * the count for the next round and completes every waiter gathered so far, first swapping in a
 * fresh list so that later signals belong to the new round. The plain overload queues a task even
 * for the last caller; the cancellable overload returns true at once for the last caller and, when
 * cancelled before release, withdraws itself and gives back its count.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public class BarrierAsync
    {

        #region Fields -----------------------------------------------------------

        /// <summary>
        /// Size of one round and the value the remaining count is reset to after each release.
        /// </summary>
        private readonly int _ParticipantCount;
        private readonly object _SignalSync = new();
        private int _RemainingParticipantCount;
        /// <summary>
        /// Waiters are added at the front, so releases are scheduled for the most recent signaler
        /// first.
        /// </summary>
        private LinkedList<TaskCompletionSource<bool>> _WaiterStack;

        #endregion

        #region Constructor ------------------------------------------------------

        public BarrierAsync(int iParticipantCount)
        {
            if (iParticipantCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(iParticipantCount), "Participant count must not be less than 1");
            }

            _RemainingParticipantCount = _ParticipantCount = iParticipantCount;

            _WaiterStack = new LinkedList<TaskCompletionSource<bool>>();
        }

        #endregion

        #region Signal Logic -----------------------------------------------------

        public Task<bool> SignalAsync()
        {
            TaskCompletionSource<bool> objCompletion = new();

            lock (_SignalSync)
            {
                _WaiterStack.AddFirst(objCompletion);

                // Example with 3 participants: the counts go 3→2→1 for the first two callers, and
                // the third call reaches 0 and releases all three tasks, including its own.
                if (--_RemainingParticipantCount == 0)
                {
                    // all participants signaled, continue all waiters and revert state

                    _RemainingParticipantCount = _ParticipantCount;

                    LinkedList<TaskCompletionSource<bool>> objPreviousWaiterStack = _WaiterStack;
                    // The list is replaced before completions are scheduled, so a waiter that
                    // signals again at once joins the next round instead of this one.
                    _WaiterStack = new LinkedList<TaskCompletionSource<bool>>();

                    foreach (TaskCompletionSource<bool> objWaiter in objPreviousWaiterStack)
                    {
                        TaskCompletionSource<bool> objWaiterLocal = objWaiter;
                        // Completion runs on the thread pool so that waiter continuations do not
                        // execute while _SignalSync is held.
                        _ = Task.Factory.StartNew(() => objWaiterLocal.TrySetResult(true));
                    }
                }
            }

            return objCompletion.Task;
        }

        //--------------------------------------------------------------------------------

        public async Task<bool> SignalAsync(System.Threading.CancellationToken sCancellationToken)
        {
            Monitor.Enter(_SignalSync);
            try
            {
                if (--_RemainingParticipantCount == 0)
                {
                    // all participants signaled, continue all waiters and revert state

                    _RemainingParticipantCount = _ParticipantCount;

                    LinkedList<TaskCompletionSource<bool>> objCurrentWaiterStack = _WaiterStack;
                    _WaiterStack = new LinkedList<TaskCompletionSource<bool>>();

                    foreach (TaskCompletionSource<bool> objWaiter in objCurrentWaiterStack)
                    {
                        TaskCompletionSource<bool> objWaiterLocal = objWaiter;

                        TaskEx.Sustain(Task.Factory.StartNew(() => objWaiterLocal.TrySetResult(true)));
                    }

                    // The final caller of a round never waits, so it returns true without queuing
                    // a completion.
                    return true;
                }
                else
                {
                    TaskCompletionSource<bool> objCompletion = new();

                    _WaiterStack.AddFirst(objCompletion);

                    // cancel completion task
                    TaskCompletionSource<bool> objCancelCompletion = new();

                    using (sCancellationToken.Register(() => objCancelCompletion.TrySetResult(true)))
                    {
                        // The lock is dropped for the await and retaken afterwards; the finally
                        // block exits it only if this thread holds it.
                        Monitor.Exit(_SignalSync);
                        Task objFinishedTask = await Task.WhenAny(objCompletion.Task, objCancelCompletion.Task).ConfigureAwait(false);
                        Monitor.Enter(_SignalSync);

                        // Cancellation counts only if the waiter is still in the current list; if
                        // a completing signal already swapped the list out, the round finished and
                        // the result is true.
                        if (objFinishedTask == objCancelCompletion.Task && _WaiterStack.Remove(objCompletion))
                        {
                            // Withdrawing gives back this participant's count, so the round again
                            // needs it. Example: with 3 participants, one waiter that signals and
                            // then cancels moves the count 3→2→3.
                            ++_RemainingParticipantCount;
                            return false;
                        }

                        return true;
                    }
                }
            }
            finally
            {
                if (Monitor.IsEntered(_SignalSync))
                {
                    Monitor.Exit(_SignalSync);
                }
            }
        }

        #endregion

    }
}
