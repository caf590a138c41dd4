/*
 * Holds the alert rules read from an XML Configuration root. The rules are three flat lists of
 * entries, keyed by a class name, a category or a friendly name, and each entry carries Enable,
 * Broadcast and NotificationType. Three lazily built dictionaries index those lists by key, and
 * ResetDictionary drops them so the next access rebuilds them from the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert
{
    [Serializable]
    [XmlRoot("Configuration")]
    public class AlertConfig
    {
        [XmlIgnore]
        private Dictionary<string, AlertType> _typeDictionary;

        [XmlIgnore]
        private Dictionary<string, AlertCategory> _categoryDictionary;

        [XmlIgnore]
        private Dictionary<string, AlertMessage> _messageDictionary;

        /// <summary>
        /// Built from the AlertType list on first read and then cached. ToDictionary throws on a
        /// duplicate or null Type, so two entries with the same key make the first lookup fail
        /// instead of picking one of them.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, AlertType> TypeDictionary =>
                    _typeDictionary ?? (_typeDictionary = AlertType.ToDictionary(t => t.Type, i => i));

        [XmlIgnore]
        public Dictionary<string, AlertCategory> CategoryDictionary =>
                    _categoryDictionary ?? (_categoryDictionary = AlertCategory.ToDictionary(t => t.Category, i => i));

        [XmlIgnore]
        public Dictionary<string, AlertMessage> MessageDictionary =>
                    _messageDictionary ?? (_messageDictionary = AlertMessage.ToDictionary(t => t.FriendlyName, i => i));

        /// <summary>
        /// Needed after the lists are changed or replaced, because the cached dictionaries
        /// otherwise keep serving the old entries.
        /// </summary>
        public void ResetDictionary()
        {
            _typeDictionary = null;
            _categoryDictionary = null;
            _messageDictionary = null;
        }

        /// <summary>
        /// With XmlElement on a list, each entry is a repeated AlertType element directly under the
        /// root, with no wrapper element. The empty default keeps the dictionaries usable when the
        /// XML has no such elements.
        /// </summary>
        [XmlElement("AlertType")] 
        public List<AlertType> AlertType { get; set; } = new List<AlertType>();

        [XmlElement("AlertCategory")] 
        public List<AlertCategory> AlertCategory { get; set; } = new List<AlertCategory>();

        [XmlElement("AlertMessage")] 
        public List<AlertMessage> AlertMessage { get; set; } = new List<AlertMessage>();
    }

    [Serializable]
    public class AlertType
    {
        [XmlElement] public string Type { get; set; }

        [XmlElement("Enable")] 
        public bool Enable { get; set; }

        [XmlElement("Broadcast")] 
        public bool Broadcast { get; set; }

        [XmlElement("NotificationType")]
        public NotificationType NotificationType { get; set; }
    }

    [Serializable]
    public class AlertCategory : AlertType
    {
        [XmlElement] public string Category { get; set; }
    }

    [Serializable]
    public class AlertMessage : AlertCategory
    {
        [XmlElement("FriendlyName")]
        public string FriendlyName { get; set; }

        [XmlElement("OverrideTitle")]
        public string OverrideTitle { get; set; }
    }
}
