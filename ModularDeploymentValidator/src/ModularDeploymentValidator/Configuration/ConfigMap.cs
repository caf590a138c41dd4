using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
{
    /// <summary>
    /// One &lt;ConfigMap&gt; entry: an appVersion attribute plus the element text.
    /// </summary>
    [System.Serializable]
    public class ConfigMap
    {
        /// <summary>
        /// Represents the appVersion tag property.
        /// </summary>
        [XmlAttribute("appVersion")]
        public string AppVersion
        {
            get; set;
        }

        /// <summary>
        /// Represents the ConfigMap value tag .
        /// </summary>
        [XmlText]
        public string Text
        {
            get; set;
        }
    }
}
