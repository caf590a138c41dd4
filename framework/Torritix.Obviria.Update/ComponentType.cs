using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>The catalog's component type code (BIOS, FRMW, DRVR ...).</summary>
    public class ComponentTypeValue
    {
        public ComponentTypeValue(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// The type of an update component: its catalog code and display name; two types are equal when their codes are.
    /// </summary>
    [DataContract]
    public class ComponentType
    {
        public static readonly ComponentType Bios = Create(new ComponentTypeValue("BIOS"), "BIOS");

        public static readonly ComponentType Firmware = Create(new ComponentTypeValue("FRMW"), "Firmware");

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Name { get; set; }

        public static ComponentType Create(ComponentTypeValue value, string name)
        {
            return new ComponentType { Value = value.Value, Name = name };
        }

        public override bool Equals(object obj)
        {
            return obj is ComponentType other && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Value ?? string.Empty).ToUpperInvariant().GetHashCode();
        }
    }
}
