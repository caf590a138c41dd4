/*
 * Groups several Value items under one element for XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorveVan
{
    [Serializable]
    public class ValueList
    {
        public ValueList()
        {
        }

        public ValueList(List<Value> values)
        {
            Values = values;
        }

        /// <summary>
        /// Each item is written as a sibling Value element directly inside ValueList, with no extra
        /// wrapper element.
        /// </summary>
        [XmlElement("Value")]
        public List<Value> Values { get; set; }
    }
}
