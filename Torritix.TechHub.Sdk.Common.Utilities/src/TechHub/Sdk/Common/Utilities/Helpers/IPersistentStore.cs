namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers;

/// <summary>Values kept across restarts under string keys.</summary>
public interface IPersistentStore
{
    T GetValue<T>(string key);

    bool ContainsKey(string key);

    bool SetValue<T>(string key, T value);

    (bool success, T? value) TryGetValue<T>(string key);

    void Remove(string key);

    void Clear();
}
