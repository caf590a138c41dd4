using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.Logger
{
    /// <summary>
    /// Named values attached to a log call; reading a missing name gives null.
    /// </summary>
    public interface ILogPropertyDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        object this[string key] { get; set; }

        bool ContainsKey(string key);

        bool TryGetValue(string key, out object value);
    }

    public class LogPropertyDictionary : ILogPropertyDictionary
    {
        private readonly Dictionary<string, object> _Items = new Dictionary<string, object>();

        public object this[string key]
        {
            get => _Items.TryGetValue(key, out var value) ? value : null;
            set => _Items[key] = value;
        }

        public void Add(string key, object value) => _Items.Add(key, value);

        public bool ContainsKey(string key) => _Items.ContainsKey(key);

        public bool TryGetValue(string key, out object value) => _Items.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
