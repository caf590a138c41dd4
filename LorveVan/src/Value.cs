/*
 * Wraps one string written as the text content of its element, with no attributes.
 */
using System;
using System.Xml.Serialization;

namespace LorveVan
{
    [Serializable]
    public class Value
    {
        public Value()
        {
        }
        public Value(string text)
        {
            Text = text;
        }

        [XmlText]
        public string Text { get; set; }
    }
}
