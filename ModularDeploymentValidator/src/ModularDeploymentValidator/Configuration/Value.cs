/*
 * XML-serializable wrapper whose Text becomes the element's text content; the parameterless
 * constructor, which XmlSerializer requires, leaves Text null.
 */
using System;
using System.Xml.Serialization;

namespace ModularDeploymentValidator.Configuration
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
