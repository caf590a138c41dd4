/*
 * XML-serializable list whose items are written as repeated Value elements with no wrapping
 * element; the parameterless constructor leaves Values null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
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

        [XmlElement("Value")]
        public List<Value> Values { get; set; }
    }
}
