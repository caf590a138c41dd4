/*
 * XML-serializable root of the application configuration: a Configuration element with a
 * configVersion attribute and repeated Group children that hold named properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
{
    [XmlRoot("Configuration")]
    [System.Serializable]
    public class AppConfig
    {
        [XmlAttribute("configVersion")]
        public string ConfigVersion
        {
            get; set;
        }

        [XmlElement("Group")]
        public List<Group> Groups
        {
            get; set;
        }
    }
}
