using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    ///     Defines methods to release resources asynchronously.
    /// </summary>
    public interface IDisposableAsync : IDisposable
    {
        /// <summary>
        ///     Releases resources asynchronously.
        /// </summary>
        /// <returns>The task that releases the resources.</returns>
        Task DisposeAsync();
    }
}
