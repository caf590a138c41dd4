/*
 * Forwards a task's outcome to a TaskCompletionSource<bool>. A fault passes on the task's
 * exception, a cancellation cancels the source, and any other outcome sets true. The Try calls
 * leave an already completed source unchanged, and Sustain is applied to the continuation task.
 */
using System;
using System.Threading.Tasks;

using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    static public class System_Threading_Task
    {
        static public void ContinueWith(this Task task, TaskCompletionSource<Boolean> taskCompletion)
        {
            task.ContinueWith
            (
                (subTask) =>
                {
                    // task.Exception is the whole AggregateException, and it is passed to the
                    // source as one exception rather than as its inner exceptions.
                    if (subTask.IsFaulted == true)
                        taskCompletion.TrySetException(task.Exception!);
                    else if (subTask.IsCanceled == true)
                        taskCompletion.TrySetCanceled();
                    else
                        taskCompletion.TrySetResult(true);
                }
            ).Sustain();
        }
    }
}
