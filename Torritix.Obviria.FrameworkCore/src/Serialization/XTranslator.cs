using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
	/// <summary>
	/// Static extension class to help read and write primitive and complex serialized pieces of data
	/// to <see cref="XElement"/> instances.
	/// </summary>
	public static class XTranslator
	{
		#region Deserialize Methods

		/// <summary>
		/// Deserializes a <see cref="XElement"/> according to the Type specified in the the elements attributes.
		/// </summary>
		/// <param name="objElement">The <see cref="XElement"/> to be deserialized.</param>
		/// <returns>An instance of the object of type [_Type].</returns>
		public static Object Deserialize(XElement objElement)
		{
			// The element name is read but dropped.
			return Deserialize(objElement, out var strName);
		}

		/// <summary>
		/// Deserializes a <see cref="XElement"/> according to the Type specified in the the elements attributes.
		/// </summary>
		/// <param name="objElement">The <see cref="XElement"/> to be deserialized.</param>
		/// <param name="strName">The name of the element</param>
		/// <returns>An instance of the object of type specified on [_Type].</returns>
		public static Object Deserialize(XElement objElement, out String strName)
		{
			// Name is optional and is null when the attribute is absent.
			strName = (String)objElement.Attribute("Name");
			var strType = (String)objElement.Attribute("Type");
			var objType = TypeEx.GetType(strType);
			if (objType == null)
			{
				throw new SerializationException("Unable to instantiate '" + strType + "' type for deserialization");
			}

			var interfaces = objType.GetInterfaces();
			// IConvertible types, such as primitives, string, enums and DateTime, are stored as
			// the element text.
			if (interfaces.Any(type => type == typeof(IConvertible)))
			{
				if (objType.IsEnum)
				{
					// Enum.Parse accepts names or numeric text, and matches case.
					return Enum.Parse(objType, (String)objElement);
				}
				if (objType == typeof(DateTime))
				{
					// RoundtripKind keeps the Kind written by the "o" format in Serialize, so a
					// UTC value stays UTC.
					return DateTime.Parse((String)objElement, null, DateTimeStyles.RoundtripKind);
				}
				// Convert.ChangeType parses with the current culture, just as Convert.ToString
				// formats in Serialize, so both sides must share a culture.
				return Convert.ChangeType((String)objElement, objType);
			}

			var serializer = new XmlSerializer(objType);
			// Other types are read from the first child node, which Serialize fills with the
			// XmlSerializer output.
			using (var reader = new StringReader(objElement.FirstNode.ToString()))
			{
				return serializer.Deserialize(reader);
			}
		}

		#endregion

		#region Serialize Methods

		/// <summary>
		/// Serializes an object into a <see cref="XElement"/>.
		/// </summary>
		/// <param name="strElementName">The name of the element.</param>
		/// <param name="strPropertyName">The name of the property or dot delimited heirarchy.</param>
		/// <param name="objValue">The serialized data to be stored on the XML Element as a string</param>
		/// <returns>An XML Element as a result of serialization.</returns>
		public static XElement Serialize(String strElementName, String strPropertyName, Object objValue)
		{
			var type = objValue.GetType();
			var interfaces = type.GetInterfaces();
			if (interfaces.Any(t => t == typeof(IConvertible)))
			{
				// DateTime uses "o" so that ticks and Kind survive. Other values use the current
				// culture through Convert.ToString.
				return new XElement(strElementName
					, new XAttribute("Name", strPropertyName)
					, new XAttribute("Type", type.GetAssemblyQualifiedNameCached())
					, objValue is DateTime dateTime ? dateTime.ToString("o") : Convert.ToString(objValue)
				);
			}

			// XmlSerializer needs a public type with a public parameterless constructor, and it
			// writes only public members.
			var serializer = new XmlSerializer(type);
			using (var rawStream = new MemoryStream())
			{
				var settings = new XmlWriterSettings
				{
					OmitXmlDeclaration = true      // Removes the XML declaration
					,
					Async = true                   // Provides more optimal serialization in case of future framework async capabilities
					,
					Indent = true                  // Each successive element is indented for better formatting.
				};

				using (var streamWriter = XmlWriter.Create(rawStream, settings))
				{
					// Define our own namespace so we don't get default namespace declaration of XmlNs, which adds an extra namespace in the string
					XmlSerializerNamespaces emptyNs = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) });
					serializer.Serialize(streamWriter, objValue, emptyNs);
					// Seek back to the start because serializer.Serializer() can leave the stream at the end.
					rawStream.Seek(0, SeekOrigin.Begin);

					var xmlSettings = new XmlReaderSettings
					{
						Async            = true // Provides more optimal deserialization in case of framework future awaitable capabilities
						,
						IgnoreWhitespace = true // No need to include the whitespace in the xml data. Saves space and will convert to proper XML while writing with other XML code.
					};

					// Reads back the bytes just written, so that the serializer output can be
					// copied into an XNode.
					using (var reader = XmlReader.Create(rawStream, xmlSettings))
					{
						reader.MoveToContent(); // Cause reader to be moved onto the root node and ignore header. This is required because XmlReader.Create will cause the reader to start at the Declaration node or whitespace.

						// XNode.ReadFrom copies the root element, so the result does not depend on
						// the stream or reader being disposed.
						return new XElement(strElementName
							, new XAttribute("Name", strPropertyName)
							, new XAttribute("Type", type.GetAssemblyQualifiedNameCached())
							, XNode.ReadFrom(reader));
					}
				}
			}
		}

		#endregion
	}
}
