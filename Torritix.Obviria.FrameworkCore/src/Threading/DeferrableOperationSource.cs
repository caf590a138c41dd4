/*
 * Lets event handlers postpone the completion of an operation. Operation is handed to handlers,
 * and each GetDeferral call replaces Task with a new pending task whose completion source is
 * wrapped by OperationDeferral.Create. If no deferral is requested, Task stays
 * TaskEx.CompletedTask.
 */
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public class DeferrableOperationSource
    {

        #region Constructors -----------------------------------------------------

        public DeferrableOperationSource()
        {
            Operation = new DeferrableOperation(this);
            Task = TaskEx.CompletedTask;
        }

        #endregion

        #region Public Members ---------------------------------------------------

        public IDeferrableOperation Operation { get; }

        public Task Task { get; private set; }

        #endregion

        #region Operation Class --------------------------------------------------

        /// <summary>
        /// Struct holding only the owner reference, so every copy acts on the same source.
        /// </summary>
        private struct DeferrableOperation : IDeferrableOperation
        {
            private readonly DeferrableOperationSource _Owner;

            public DeferrableOperation(DeferrableOperationSource objOwner)
            {
                _Owner = objOwner;
            }

            public IOperationDeferral GetDeferral()
            {
                TaskCompletionSource<bool> objCompletion = new();

                // Each call overwrites Task, so after several deferrals Task follows only the last
                // one.
                _Owner.Task = objCompletion.Task;

                return OperationDeferral.Create(objCompletion);
            }
        }

        #endregion

    }
}
