using System.Reflection;
using System.Runtime.ExceptionServices;
using Torritix.TechHub.Common.Utilities.BaseClasses;

namespace Torritix.TechHub.Common.Utilities.Extensions;

/// <summary>
/// Calls one plugin method through reflection and awaits what it returns (a value, a Task or a ValueTask).
/// Calls wait for each other unless the method's attribute allows concurrent calls; disposing cancels
/// the calls still waiting.
/// </summary>
internal sealed class MethodWrapper : IDisposable
{
    private readonly object _target;
    private readonly MethodInfo _method;
    private readonly SemaphoreSlim? _serializer;
    private readonly CancellationTokenSource _disposed = new();

    public MethodWrapper(object target, MethodInfo method, IConcurrencyControl concurrency)
    {
        _target = target;
        _method = method;
        _serializer = concurrency?.AllowConcurrentCalls == true ? null : new SemaphoreSlim(1, 1);
    }

    public MethodInfo MethodInfo => _method;

    public async Task InvokeTaskAsync(object?[] args, CancellationToken ct) => await InvokeAsync(args, ct);

    public async Task<T> InvokeTaskAsync<T>(object?[] args, CancellationToken ct) => (T)(await InvokeAsync(args, ct))!;

    public async Task<T> InvokeValueTaskAsync<T>(object?[] args, CancellationToken ct) => (T)(await InvokeAsync(args, ct))!;

    public async Task<T> InvokeDynamicTaskAsync<T>(object?[] args, CancellationToken ct) => (T)(await InvokeAsync(args, ct))!;

    private async Task<object?> InvokeAsync(object?[] args, CancellationToken ct)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, _disposed.Token);
        if (_serializer != null)
        {
            await _serializer.WaitAsync(linked.Token);
        }

        try
        {
            object? result;
            try
            {
                result = _method.Invoke(_target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            return await AwaitResultAsync(result);
        }
        finally
        {
            _serializer?.Release();
        }
    }

    private static async Task<object?> AwaitResultAsync(object? result)
    {
        if (result == null)
        {
            return null;
        }

        var type = result.GetType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ValueTask<>))
        {
            result = type.GetMethod(nameof(ValueTask<int>.AsTask))!.Invoke(result, null);
        }
        else if (result is ValueTask valueTask)
        {
            result = valueTask.AsTask();
        }

        if (result is not Task task)
        {
            return result;
        }

        await task;
        var taskType = task.GetType();
        return taskType.IsGenericType ? taskType.GetProperty(nameof(Task<int>.Result))!.GetValue(task) : null;
    }

    public void Dispose()
    {
        _disposed.Cancel();
        _disposed.Dispose();
        _serializer?.Dispose();
    }
}
