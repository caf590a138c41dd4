/*
 * Converts objects to and from XML text with XmlSerializer, logging failures through the injected
 * ILog instead of throwing. The serializer is built from the static type T, so Serialize and
 * Deserialize need the same T for text to round-trip.
 */
using Torritix.Client.Framework.Common;
using Torritix.Digital.Delivery.Core.Interfaces;
using System;
using System.IO;

namespace Torritix.Digital.Delivery.Core.Helper
{
    public class ObjectSerializationProvider : IObjectSerializationProvider
    {
        private readonly ILog _logging;

        public ObjectSerializationProvider(ILog logging)
        {
            _logging = logging;
        }

        /// <summary>
        /// Returns string.Empty after logging on failure. StringWriter reports UTF-16 as its
        /// encoding, so the XML declaration in the result names utf-16.
        /// </summary>
        public string Serialize<T>(T dataToSerialize)
        {
            try
            {
                StringWriter stringwriter = new System.IO.StringWriter();
                var serializer = new
                    System.Xml.Serialization.XmlSerializer(typeof(T));
                serializer.Serialize(stringwriter, dataToSerialize);
                return stringwriter.ToString();
            }
            catch (Exception exc)
            {
                _logging.Error(exc, "Serialize Failed to serialize Error : " + exc.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, on any failure, including a null
        /// xmlText, which makes StringReader throw; a failed parse and a null result look the same
        /// to the caller.
        /// </summary>
        public T Deserialize<T>(string xmlText)
        {
            try
            {
                StringReader stringReader = new StringReader(xmlText);

                System.Xml.Serialization.XmlSerializer serializer = new
                    System.Xml.Serialization.XmlSerializer(typeof(T));
                var streamReader = serializer.Deserialize(stringReader);
                if (streamReader != null)
                    return (T)streamReader;
            }
            catch (Exception exc)
            {
                _logging.Error(exc, "Deserialize Failed to Deserialize Error : " + exc.Message);
            }
            return default(T);
        }
    }
}
