using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>The catalog's category code of a component.</summary>
    public class CategoryValue
    {
        public CategoryValue(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// The category of an update component: its catalog code and display name.
    /// </summary>
    [DataContract]
    public class Category
    {
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Name { get; set; }

        public static Category Create(CategoryValue value, string name)
        {
            return new Category { Value = value.Value, Name = name };
        }

        public override bool Equals(object obj)
        {
            return obj is Category other && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Value ?? string.Empty).ToUpperInvariant().GetHashCode();
        }
    }
}
