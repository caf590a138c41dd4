namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    ///     Defines methods and properties to represent a reference typed instance that can get reference count.
    /// </summary>
    public interface IReferenceCountable
    {
        /// <summary>
        ///     Increases reference count by one.
        /// </summary>
        /// <returns>
        ///     New reference count.
        /// </returns>
        int AddRef();

        /// <summary>
        ///     Decreases reference count by one.
        /// </summary>
        /// <param name="state"> Owner instance.</param>
        /// <returns>
        ///     New reference count.
        /// </returns>
        int Release(object state = null);
    }
}
