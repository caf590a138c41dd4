/*
 * XML-serializable Property element with a Name attribute and an optional single Value or
 * ValueList child; Program reads the entries of ValueList.Values by property name.
 */
using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
{
    [System.Serializable]
    public class Property
    {
        [XmlAttribute("Name")]
        public string Name
        {
            get; set;
        }

        [XmlElement("Value")]
        public Value Value
        {
            get; set;
        }

        [XmlElement("ValueList")]
        public ValueList ValueList
        {
            get; set;
        }          
    }
}
