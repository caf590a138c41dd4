using System;

namespace Torritix.Client.Framework.Plugin.Scheduler.Interfaces
{
    /// <summary>
    /// A task the scheduler runs; stopping it ends its runs.
    /// </summary>
    public interface IScheduledTask : IDisposable
    {
        string Name { get; }

        /// <summary>Raised after each run of the task's action.</summary>
        event EventHandler TaskCompleted;

        void Stop();
    }
}
