namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    ///     Defines methods to represent an operation whose completion can be deferred.
    /// </summary>
    public interface IDeferrableOperation
    {
        /// <summary>
        ///     Requests a deferral of the operation.
        /// </summary>
        /// <returns>The deferral of the operation.</returns>
        IOperationDeferral GetDeferral();
    }
}
