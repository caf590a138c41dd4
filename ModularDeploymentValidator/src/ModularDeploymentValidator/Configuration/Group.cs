/*
 * XML-serializable Group element with a Name attribute and repeated Property children; Program
 * looks up the group named Plugins here.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
{
    [System.Serializable]
    public class Group
    {
        [XmlAttribute("Name")]
        public string Name
        {
            get; set;
        }

        [XmlElement("Property")]
        public List<Property> Properties
        {
            get; set;
        }
    }
}
