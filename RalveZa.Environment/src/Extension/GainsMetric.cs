using System.Collections.Generic;

namespace RalveZa.Environment.Extension
{
    /// <summary>
    /// A gains metric: a key with a value (leaf) or with nested metrics (composite).
    /// </summary>
    public interface IGainsMetric
    {
        string Key { get; }
    }

    public class GainsMetricLeaf : IGainsMetric
    {
        public GainsMetricLeaf(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public object Value { get; }
    }

    public class GainsMetricComposite : IGainsMetric
    {
        public GainsMetricComposite(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public List<IGainsMetric> Children { get; } = new List<IGainsMetric>();
    }
}
