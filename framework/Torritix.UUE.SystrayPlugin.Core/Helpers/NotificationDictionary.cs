using System;
using System.Collections.Concurrent;

namespace Torritix.UUE.SystrayPlugin.Core.Helpers
{
    /// <summary>
    /// Popup ids per popup kind; a kind reset to Guid.Empty counts as its popup removed.
    /// </summary>
    public class NotificationDictionary : ConcurrentDictionary<string, Guid>
    {
        public event EventHandler<NotificationEventArgs> AddOrUpdateChanged;

        public new Guid AddOrUpdate(string key, Guid addValue, Func<string, Guid, Guid> updateValueFactory)
        {
            TryGetValue(key, out var oldGuid);
            var newGuid = base.AddOrUpdate(key, addValue, updateValueFactory);
            AddOrUpdateChanged?.Invoke(this, new NotificationEventArgs { OldGuid = oldGuid, IsRemoved = newGuid == Guid.Empty && oldGuid != Guid.Empty });
            return newGuid;
        }
    }
}
