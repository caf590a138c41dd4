using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Obviria.Configuration;

namespace RalveZa.Plugin.LorveVan.DisplayableElements
{
    /// <summary>
    /// The kinds of UI element the app config deploys; each publishes its elements' settings under its name.
    /// </summary>
    public enum DisplayableElementType
    {
        Suggestion,
        StickyBanner,
        Url,
    }

    /// <summary>
    /// A suggestion, sticky banner or link of the UI config: its id, the plugin (category) it belongs to, its
    /// link, and how long it stays hidden (Duration in Unit).
    /// </summary>
    public class DisplayableElement
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Category { get; set; }

        [XmlAttribute]
        public string URL { get; set; }

        [XmlAttribute]
        public string Duration { get; set; }

        [XmlAttribute]
        public string Unit { get; set; }
    }

    /// <summary>
    /// UISuggestions.xml.
    /// </summary>
    public class UISuggestions
    {
        public SuggestionGroup Group { get; set; }

        public class SuggestionGroup
        {
            [XmlElement("Suggestion")]
            public List<DisplayableElement> Suggestions { get; set; }
        }
    }

    /// <summary>
    /// UIStickies.xml.
    /// </summary>
    public class UIStickies
    {
        public StickyGroup Group { get; set; }

        public class StickyGroup
        {
            [XmlElement("Sticky")]
            public List<DisplayableElement> Stickies { get; set; }
        }
    }

    /// <summary>
    /// UIUrls.xml.
    /// </summary>
    public class UIUrls
    {
        public UrlGroup Group { get; set; }

        public class UrlGroup
        {
            [XmlElement("Url")]
            public List<DisplayableElement> Urls { get; set; }
        }
    }

    /// <summary>
    /// The status of one element: T is a type made for the element, so each has its own stored value.
    /// </summary>
    public sealed class Status<T> : Config<Status<T>>
    {
        public static ConfigValue<DisplayableElementStatus> Value
        {
            get => Get(DisplayableElementStatus.Active);
            set => Set(value);
        }
    }
}
