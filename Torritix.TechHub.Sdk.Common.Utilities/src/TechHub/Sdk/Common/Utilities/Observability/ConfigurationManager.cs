using Microsoft.Win32;

namespace Torritix.TechHub.Sdk.Common.Utilities.Observability;

/// <summary>
/// Configuration kept under registry keys named by their full path (HKEY_LOCAL_MACHINE\...).
/// </summary>
public interface IConfigurationManager
{
    bool ExistsKey(string keyName);

    void CreateKey(string keyName);

    string[] GetValueNames(string keyName);

    object? GetValue(string keyName, string valueName, object? defaultValue = null);

    void SetValue(string keyName, string valueName, object value);

    void DeleteValue(string keyName, string valueName);

    /// <summary>
    /// Calls <paramref name="onChange"/> (key, value name, new value) for each value of the key (or only
    /// <paramref name="valueName"/>) that is added or changed, until the returned watch is disposed.
    /// </summary>
    IDisposable Watch(string keyName, string? valueName, Action<string, string?, object?> onChange);
}

/// <summary>
/// The registry-backed <see cref="IConfigurationManager"/>. Watching polls the key.
/// </summary>
public class ConfigurationManager : IConfigurationManager
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

    private static RegistryKey OpenKey(string keyName, bool writable)
    {
        var separator = keyName.IndexOf('\\');
        var hive = separator < 0 ? keyName : keyName[..separator];
        var path = separator < 0 ? string.Empty : keyName[(separator + 1)..];
        var root = hive.ToUpperInvariant() switch
        {
            "HKEY_LOCAL_MACHINE" or "HKLM" => Registry.LocalMachine,
            "HKEY_CURRENT_USER" or "HKCU" => Registry.CurrentUser,
            "HKEY_USERS" => Registry.Users,
            "HKEY_CLASSES_ROOT" => Registry.ClassesRoot,
            _ => throw new ArgumentException($"Unknown registry hive in {keyName}", nameof(keyName))
        };
        return path.Length == 0 ? root : root?.OpenSubKey(path, writable);
    }

    public bool ExistsKey(string keyName)
    {
        using var key = OpenKey(keyName, false);
        return key != null;
    }

    public void CreateKey(string keyName)
    {
        var separator = keyName.IndexOf('\\');
        using var root = OpenKey(keyName[..separator], true);
        root?.CreateSubKey(keyName[(separator + 1)..])?.Dispose();
    }

    public string[] GetValueNames(string keyName)
    {
        using var key = OpenKey(keyName, false);
        return key?.GetValueNames() ?? [];
    }

    public object? GetValue(string keyName, string valueName, object? defaultValue)
    {
        using var key = OpenKey(keyName, false);
        return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
    }

    public void SetValue(string keyName, string valueName, object value)
    {
        using var key = OpenKey(keyName, true);
        key?.SetValue(valueName, value);
    }

    public void DeleteValue(string keyName, string valueName)
    {
        using var key = OpenKey(keyName, true);
        key?.DeleteValue(valueName, false);
    }

    public IDisposable Watch(string keyName, string? valueName, Action<string, string?, object?> onChange)
    {
        var known = Snapshot(keyName, valueName);
        return new Timer(_ =>
        {
            var current = Snapshot(keyName, valueName);
            foreach (var (name, value) in current)
            {
                if (!known.TryGetValue(name, out var old) || !Equals(old, value))
                {
                    onChange(keyName, name, value);
                }
            }

            known = current;
        }, null, PollInterval, PollInterval);
    }

    private Dictionary<string, object?> Snapshot(string keyName, string? valueName)
        => GetValueNames(keyName)
           .Where(n => valueName == null || n == valueName)
           .ToDictionary(n => n, n => GetValue(keyName, n, null));
}
