namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions;

/// <summary>Waits for a task from synchronous code (a property accessor), rethrowing its own exception.</summary>
public static class TaskSynchronizeExtensions
{
    public static void Synchronize(this Task task) => task.GetAwaiter().GetResult();

    public static T Synchronize<T>(this Task<T> task) => task.GetAwaiter().GetResult();
}
