using System.Collections;
using System.Management;

namespace Torritix.TechHub.Sdk.Common;

/// <summary>
/// Runs one WMI query: a class of a namespace, or a class with its WHERE clause on root\cimv2.
/// </summary>
public sealed class SmarterWmiHelper2
{
    private readonly string _scope;
    private readonly string _query;

    public SmarterWmiHelper2(string scope, string className)
    {
        _scope = scope;
        _query = $"SELECT * FROM {className}";
    }

    public SmarterWmiHelper2(string query)
    {
        _scope = @"root\cimv2";
        _query = $"SELECT * FROM {query}";
    }

    /// <summary>The matching objects; disposing the result disposes them.</summary>
    public DisposableEnumerable<ManagementObject> Get()
    {
        using var searcher = new ManagementObjectSearcher(_scope, _query);
        using var results = searcher.Get();
        return new DisposableEnumerable<ManagementObject>(results.Cast<ManagementObject>().ToList());
    }
}

/// <summary>
/// A list of disposable items that disposes them all when it is disposed.
/// </summary>
public sealed class DisposableEnumerable<T> : IEnumerable<T>, IDisposable where T : IDisposable
{
    private readonly IReadOnlyList<T> _items;

    public DisposableEnumerable(IEnumerable<T> items) => _items = items.ToList();

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
        foreach (var item in _items)
        {
            item?.Dispose();
        }
    }
}

/// <summary>
/// Typed reads of WMI object properties.
/// </summary>
public static class ManagementObjectExtensions
{
    /// <summary>The property's value as T, or <paramref name="defaultValue"/> when it is missing or null.</summary>
    public static T GetValueOrDefault<T>(this ManagementBaseObject managementObject, string propertyName, T defaultValue = default!)
    {
        try
        {
            return managementObject[propertyName] is { } value ? (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)) : defaultValue;
        }
        catch (ManagementException)
        {
            return defaultValue;
        }
    }
}
