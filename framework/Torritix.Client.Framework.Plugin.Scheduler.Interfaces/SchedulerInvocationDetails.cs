using System;

namespace Torritix.Client.Framework.Plugin.Scheduler.Interfaces
{
    /// <summary>
    /// Why and for which time a task's action runs.
    /// </summary>
    public class SchedulerInvocationDetails
    {
        public SchedulerInvocationDetails(ExecutionType executionType, DateTime intendedExecutionTimeUTC)
        {
            ExecutionType = executionType;
            IntendedExecutionTimeUTC = intendedExecutionTimeUTC;
        }

        public ExecutionType ExecutionType { get; }

        public DateTime IntendedExecutionTimeUTC { get; }
    }
}
