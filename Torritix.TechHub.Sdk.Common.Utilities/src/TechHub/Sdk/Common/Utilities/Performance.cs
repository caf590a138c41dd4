using System.Diagnostics;

namespace Torritix.TechHub.Sdk.Common.Utilities;

/// <summary>Measures how long an operation runs.</summary>
public sealed class Performance
{
    public TimeSpan ExecutionTimeSpan { get; private set; }

    public async Task MeasureExecution(Func<Task> action)
    {
        var watch = Stopwatch.StartNew();
        try
        {
            await action();
        }
        finally
        {
            ExecutionTimeSpan = watch.Elapsed;
        }
    }

    public T MeasureExecution<T>(Func<T> action)
    {
        var watch = Stopwatch.StartNew();
        try
        {
            return action();
        }
        finally
        {
            ExecutionTimeSpan = watch.Elapsed;
        }
    }

    public async Task<T> MeasureExecutionAsync<T>(Func<Task<T>> action)
    {
        var watch = Stopwatch.StartNew();
        try
        {
            return await action();
        }
        finally
        {
            ExecutionTimeSpan = watch.Elapsed;
        }
    }
}
