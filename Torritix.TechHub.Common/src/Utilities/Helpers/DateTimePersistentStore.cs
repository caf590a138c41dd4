using System.Globalization;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.Helpers;

/// <summary>Points in time kept in a persistent store under a key (round-trip text, UTC).</summary>
public class DateTimePersistentStore
{
    private readonly IDtpLog _log;
    private readonly IPersistentStore _persistentStore;
    private readonly object _sync = new();

    public DateTimePersistentStore(IDtpLog log, IPersistentStore persistentStore)
    {
        _log = log;
        _persistentStore = persistentStore;
    }

    /// <summary>The time stored under the key; <see cref="DateTime.MinValue"/> when none is.</summary>
    public DateTime GetTimeInfo(string key)
    {
        lock (_sync)
        {
            var (found, value) = _persistentStore.TryGetValue<string>(key);
            return found && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time) ? time : DateTime.MinValue;
        }
    }

    public void SetTimeInfo(string key, DateTime time)
    {
        lock (_sync)
        {
            if (_persistentStore.ContainsKey(key))
            {
                _persistentStore.Remove(key);
            }
            _persistentStore.SetValue(key, time.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
            _log.Trace($"{key} set to {time:O}");
        }
    }
}
