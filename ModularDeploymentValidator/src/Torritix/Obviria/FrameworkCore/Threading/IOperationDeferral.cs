using System;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// A deferral handed out by an <see cref="IDeferrableOperation"/>; disposing it completes the deferral.
    /// </summary>
    public interface IOperationDeferral : IDisposable
    {
    }
}
