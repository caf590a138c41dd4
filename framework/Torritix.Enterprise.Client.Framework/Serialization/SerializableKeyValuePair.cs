namespace Torritix.Enterprise.Client.Framework.Serialization
{
    /// <summary>
    /// A key/value pair XmlSerializer can write and read (KeyValuePair's members are read-only).
    /// </summary>
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }

        public override string ToString() => $"[{Key}, {Value}]";
    }
}
