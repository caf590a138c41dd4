/*
 * Passes a value, or a task's result, into a function inline, so calls can be chained left to
 * right. The async forms wait for the source task and turn its fault or cancellation into an
 * exception. Otherwise they run the next async step on its result.
 */
using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for any object
    /// </summary>
    public static class System_Object
    {
        public static TOut Pipe<TIn, TOut>(this TIn objValue, Func<TIn, TOut> fnAction)
        {
            return fnAction(objValue);
        }

        public static void Pipe<TIn>(this TIn objValue, Action<TIn> fnAction)
        {
            fnAction(objValue);
        }

        public static Task<TOut> PipeAsync<TIn, TOut>(this Task<TIn> objValueTask, Func<TIn, Task<TOut>> fnAction)
        {
            // ContinueWith yields a Task<Task<TOut>>. Unwrap at the end returns a task that
            // completes along with fnAction's own task.
            return objValueTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    // Flatten merges nested AggregateExceptions and InnerException takes the first
                    // one, so the caller sees the underlying error instead of a wrapper.
                    throw System_Exception.ReThrow(task.Exception.Flatten().InnerException);
                }
                else if (task.IsCanceled)
                {
                    // A canceled source ends here, so fnAction never runs on a missing result.
                    throw new OperationCanceledException();
                }

                return fnAction(task.Result);
            }).Unwrap();
        }

        public static Task PipeAsync<TIn>(this Task<TIn> objValueTask, Func<TIn, Task> fnAction)
        {
            return objValueTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    throw System_Exception.ReThrow(task.Exception.Flatten().InnerException);
                }
                else if (task.IsCanceled)
                {
                    throw new OperationCanceledException();
                }

                return fnAction(task.Result);
            }).Unwrap();
        }
    }
}
