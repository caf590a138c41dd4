using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorveVan
{
    /// <summary>
    /// A configuration layer: named groups of properties (same shape as ModularDeploymentValidator's).
    /// </summary>
    [Serializable]
    [XmlRoot("Configuration")]
    public class AppConfig
    {
        [XmlAttribute("configVersion")]
        public string ConfigVersion { get; set; }

        [XmlElement("Group")]
        public List<Group> Groups { get; set; }
    }

    /// <summary>
    /// The index of a configuration package: the product it is for and the version config of each app version.
    /// </summary>
    [Serializable]
    [XmlRoot("Manifest")]
    public class IndexConfig
    {
        [XmlAttribute("productId")]
        public string ProductId { get; set; }

        [XmlElement("ConfigMap")]
        public List<ConfigMap> ConfigMaps { get; set; }
    }
}
