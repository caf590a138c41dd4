using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torritix.Obviria.Update.XmlModels
{
    /// <summary>
    /// The precedence catalog: releases never offered (block list), releases offered without the install delay
    /// (green list) and updates offered only when asked for (hidden list).
    /// </summary>
    [XmlRoot("PrecedenceCatalog")]
    public class PrecedenceCatalogManifest
    {
        [XmlArray("Blocklist")]
        [XmlArrayItem("Item")]
        public List<PrecedenceItem> Blocklist { get; set; } = new List<PrecedenceItem>();

        [XmlArray("Greenlist")]
        [XmlArrayItem("Item")]
        public List<PrecedenceItem> Greenlist { get; set; } = new List<PrecedenceItem>();

        [XmlArray("Hiddenlist")]
        [XmlArrayItem("SoftwareComponent")]
        public List<SoftwareComponent> Hiddenlist { get; set; } = new List<SoftwareComponent>();
    }

    public class PrecedenceItem
    {
        [XmlAttribute("releaseID")]
        public string ReleaseID { get; set; }
    }
}
