/*
 * Writes values as child elements of one XML element, in call order, which XDeserializer must
 * follow when reading back. Primitive writes go through WritePrimitive, which stores the value's
 * text or, for null, an empty child named Null. Self-serializable objects get an element with a
 * Type attribute holding the qualified type name and are filled by a nested XSerializer.
 * Collections get an element with a Count attribute and one child per item, written by a delegate.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.Xml;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
	/// <summary>
	/// A serializer implementation that writes .NET types and object to an XML elements.
	/// </summary>
	public class XSerializer
		: ISelfSerializer
	{
		#region Instance Management

		/// <summary>
		/// Every write appends to this element, and the instance keeps no other state.
		/// </summary>
		private readonly XElement _Element;

		/// <summary>
		/// Initializes a new instance of the <see cref="XSerializer"/> class.
		/// </summary>
		/// <param name="objElement">The object element.</param>
		public XSerializer(XElement objElement)
		{
			_Element = objElement;
		}

		#endregion

		#region Write Value Methods

		/// <see cref="ISelfSerializer.Write(System.String,System.Boolean)"/>
		public void Write(String strName, Boolean bValue)
		{
			WritePrimitive(strName, bValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Byte)"/>
		public void Write(String strName, Byte btValue)
		{
			WritePrimitive(strName, btValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Char)"/>
		public void Write(String strName, Char cValue)
		{
			WritePrimitive(strName, cValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.DateTime)"/>
		public void Write(String strName, DateTime sValue)
		{
			// The "s" format drops fractions of a second and the time zone, so ReadDateTime gets
			// back a value truncated to the second.
			WritePrimitive(strName, sValue.ToString("s"));
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Decimal)"/>
		public void Write(String strName, Decimal mValue)
		{
			WritePrimitive(strName, mValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Double)"/>
		public void Write(String strName, Double dValue)
		{
			// G17 gives enough digits for the text to parse back to the same double.
			WritePrimitive(strName, dValue.ToString("G17"));
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Int16)"/>
		public void Write(String strName, Int16 shValue)
		{
			WritePrimitive(strName, shValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Int32)"/>
		public void Write(String strName, Int32 iValue)
		{
			WritePrimitive(strName, iValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Int64)"/>
		public void Write(String strName, Int64 lValue)
		{
			WritePrimitive(strName, lValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.SByte)"/>
		public void Write(String strName, SByte sbValue)
		{
			WritePrimitive(strName, sbValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Single)"/>
		public void Write(String strName, Single fValue)
		{
			// The single is written with up to 16 significant digits.
			WritePrimitive(strName, fValue.ToString("G16"));
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.UInt16)"/>
		public void Write(String strName, UInt16 usValue)
		{
			WritePrimitive(strName, usValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.UInt32)"/>
		public void Write(String strName, UInt32 uiValue)
		{
			WritePrimitive(strName, uiValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.UInt64)"/>
		public void Write(String strName, UInt64 ulValue)
		{
			WritePrimitive(strName, ulValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.String)"/>
		public void Write(String strName, String strValue)
		{
			WritePrimitive(strName, strValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Byte[])"/>
		public void Write(String strName, Byte[] btarrValue)
		{
			// Bytes are hex-encoded, and a null array is passed on as a null string so it gets the
			// Null marker.
			WritePrimitive(strName, btarrValue != null ? ConvertEx.HexStringEncode(btarrValue) : null);
		}

		#endregion

		#region Write Complex Methods

		/// <see cref="ISelfSerializer.Write(System.String,ISelfSerializable)" />
		public void Write(String strName, ISelfSerializable objSerializable)
		{
			// Check if the object is null
			if (objSerializable != null)
			{
				// The Type attribute lets XDeserializer.ReadValue create the concrete runtime type
				// even when it is declared as a base type or interface.
				var xElement = new XElement(strName, new XAttribute("Type", objSerializable.GetType().GetAssemblyQualifiedNameCached()));
				// The object writes its own fields into the new element before it is attached
				// here.
				objSerializable.Serialize(new XSerializer(xElement));
				_Element.Add(xElement);
			}
			else
			{
				// A missing Type attribute marks null, which ReadValue turns into default(T).
				_Element.Add(new XElement(strName));
			}
		}

		/// <see cref="ISelfSerializer.Write{T}(System.String,System.Collections.Generic.ICollection{T})"/>
		public void Write<T>(String strName, ICollection<T> objSerializableList)
			where T : ISelfSerializable
		{
			Write(strName, "Item", objSerializableList);
		}

		/// <see cref="ISelfSerializer.Write{T}(System.String,System.String,System.Collections.Generic.ICollection{T})"/>
		public void Write<T>(String strName, String strItemName, ICollection<T> objSerializableList)
			where T : ISelfSerializable
		{
			// Each item is written through Entry.Write, which picks the ISelfSerializable overload
			// and so gives each item its own Type attribute.
			Write(strName, strItemName, objSerializableList, (serializer, name, value) => Entry.Write(serializer, name, value));
		}

		/// <see cref="ISelfSerializer.Write{T}(System.String,System.Collections.Generic.ICollection{T},Torritix.Obviria.FrameworkCore.Serialization.WriteEntry{T})"/>
		public void Write<T>(String strName, ICollection<T> objSerializableList, WriteEntry<T> fnWriteEntry)
		{
			Write(strName, "Item", objSerializableList, fnWriteEntry);
		}

		/// <see cref="ISelfSerializer.Write{T}(System.String,System.String,System.Collections.Generic.ICollection{T},Torritix.Obviria.FrameworkCore.Serialization.WriteEntry{T})"/>
		public void Write<T>(String strName, String strItemName, ICollection<T> objSerializableList, WriteEntry<T> fnWriteEntry)
		{
			if (objSerializableList != null)
			{
				// Count is taken from the collection before enumeration, and ReadCollection reads
				// exactly that many items.
				var xElement = new XElement(strName, new XAttribute("Count", objSerializableList.Count));
				_Element.Add(xElement);
				var xSerializer = new XSerializer(xElement);
				foreach (var element in objSerializableList)
				{
					fnWriteEntry(xSerializer, strItemName, element);
				}
			}
			else
			{
				// An element without Count is read back by ReadCollection as a null collection,
				// not an empty one.
				_Element.Add(new XElement(strName));
			}
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// For a non-nullable value type varValue is never null, so only reference types and
		/// nullable values take the Null branch. A null string becomes an element holding a single
		/// empty child element named Null.
		/// </summary>
		private void WritePrimitive<T>(String strName, T varValue)
		{
			// Special handling for null strings
			_Element.Add(new XElement(strName, varValue != null ? (object)new XTextEx(varValue.ToString()) : new XElement("Null")));
		}

		#endregion
	}
}
