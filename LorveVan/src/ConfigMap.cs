/*
 * Maps one XML element to its appVersion attribute and its inner text, both handled by
 * XmlSerializer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace LorveVan
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ConfigMap
    {
        [XmlAttribute("appVersion")]
        public string AppVersion { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
