namespace Torritix.TechHub.Common.Utilities.Helpers;

/// <summary>Runs asynchronous work to its end from synchronous code (timer callbacks).</summary>
public static class SyncHelper
{
    public static void Synchronize(Task task) => task.GetAwaiter().GetResult();
}
