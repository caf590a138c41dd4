/*
 * Holds one named XML property, with Name as an attribute and an optional Value child and optional
 * ValueList child.
 */
using System;
using System.Xml.Serialization;

namespace LorveVan
{
    [Serializable]
    public class Property
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// reading.
        /// </summary>
        public Property()
        {
        }
        /// <summary>
        /// Both payloads default to null, and a null element is left out when writing.
        /// </summary>
        public Property(string name, Value value = null, ValueList valueList = null)
        {
            Name = name;
            Value = value;
            ValueList = valueList;
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Value")]
        public Value Value { get; set; }

        [XmlElement("ValueList")]
        public ValueList ValueList { get; set; }
    }
}
