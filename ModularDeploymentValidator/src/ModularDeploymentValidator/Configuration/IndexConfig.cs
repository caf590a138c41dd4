using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
{
    /// <summary>
    /// Root element &lt;Manifest&gt;. The dateTime attribute must be in XML date format, or
    /// deserialization fails.
    /// </summary>
    [XmlRoot("Manifest")]
    [System.Serializable]
    public class IndexConfig
    {
        /// <summary>
        /// Represents the productId attribute.
        /// </summary>
        [XmlAttribute("productId")]
        public string ProductId
        {
            get; set;
        }

        /// <summary>
        /// Represents the base location attribute.
        /// </summary>
        [XmlAttribute("baseLocation")]
        public string BaseLocation
        {
            get; set;
        }

        /// <summary>
        /// Represents the dateTime attribute.
        /// </summary>
        [XmlAttribute("dateTime")]
        public DateTime CreationTime
        {
            get; set;
        }

        [XmlAttribute("identifier")]
        public string Identifier
        {
            get; set;
        }

        /// <summary>
        /// Represents the version attribute.
        /// </summary>
        [XmlAttribute("version")]
        public string Version
        {
            get; set;
        }

        /// <summary>
        /// Represents the list of ConfigMap elements in config.
        /// </summary>
        [XmlElement("ConfigMap")]
        public List<ConfigMap> ConfigMaps
        {
            get; set;
        }
    }
}
