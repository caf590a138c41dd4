/*
 * Reads values back from the child elements of one XML element in the order XSerializer wrote
 * them. Every read goes through ReadNext, which advances a single enumerator over the direct
 * children and throws SerializationException when the next element is missing or has a different
 * name, so calls must repeat the write sequence exactly. Primitive values are converted from
 * element text, with a child named Null standing for null. Nested objects and collections are read
 * by a new XDeserializer over their own element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
	/// <summary>
	/// A deserializer implementation that reads data from an XML object into .NET types and object.
	/// </summary>
	public class XDeserializer
		: ISelfDeserializer
	{
		#region Instance Management

		/// <summary>
		/// Initializes a new instance of the <see cref="XDeserializer"/> class.
		/// </summary>
		/// <param name="objElement">The object element.</param>
		public XDeserializer(XElement objElement)
		{
			// The enumerator is created once and never reset, so each instance can read its
			// children only once, front to back.
			_ElementEnum = objElement.Elements().GetEnumerator();
		}

		#endregion

		#region Read Value Methods

		/// <see cref="ISelfDeserializer.ReadBoolean(string)"/>
		public Boolean ReadBoolean(String strName)
		{
			return ReadPrimitive<Boolean>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadByte(string)"/>
		public Byte ReadByte(String strName)
		{
			return ReadPrimitive<Byte>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadChar(string)"/>
		public Char ReadChar(String strName)
		{
			return ReadPrimitive<Char>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadDateTime(string)"/>
		public DateTime ReadDateTime(String strName)
		{
			var objString = ReadPrimitive<String>(strName);
			// The text comes from XSerializer's "s" format, so the parsed value has whole seconds
			// and no time zone.
			return DateTime.Parse(objString);
		}

		/// <see cref="ISelfDeserializer.ReadDecimal(string)"/>
		public Decimal ReadDecimal(String strName)
		{
			return ReadPrimitive<Decimal>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadDouble(string)"/>
		public Double ReadDouble(String strName)
		{
			return ReadPrimitive<Double>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadInt16(string)"/>
		public Int16 ReadInt16(String strName)
		{
			return ReadPrimitive<Int16>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadInt32(string)"/>
		public Int32 ReadInt32(String strName)
		{
			return ReadPrimitive<Int32>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadInt64(string)"/>
		public Int64 ReadInt64(String strName)
		{
			return ReadPrimitive<Int64>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadSByte(string)"/>
		public SByte ReadSByte(String strName)
		{
			return ReadPrimitive<SByte>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadSingle(string)"/>
		public Single ReadSingle(String strName)
		{
			return ReadPrimitive<Single>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadString(string)"/>
		public String ReadString(String strName)
		{
			return ReadPrimitive<String>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadUInt16(string)"/>
		public UInt16 ReadUInt16(String strName)
		{
			return ReadPrimitive<UInt16>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadUInt32(string)"/>
		public UInt32 ReadUInt32(String strName)
		{
			return ReadPrimitive<UInt32>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadUInt64(string)"/>
		public UInt64 ReadUInt64(String strName)
		{
			return ReadPrimitive<UInt64>(strName);
		}

		/// <see cref="ISelfDeserializer.ReadBytes(string)"/>
		public Byte[] ReadBytes(String strName)
		{
			var strValue = ReadPrimitive<String>(strName);
			// A Null marker makes ReadPrimitive return null, which is passed through instead of
			// being decoded.
			return strValue != null ? ConvertEx.HexStringDecode(strValue) : null;
		}

		#endregion

		#region Read Complex Methods

		/// <see cref="ISelfDeserializer.ReadValue{T}(string)"/>
		public T ReadValue<T>(String strName)
			where T : ISelfSerializable
		{
			var xElement = ReadNext(strName);

			// Is this element null?
			var strType = (String)xElement.Attribute("Type");
			// XSerializer writes a null object as an empty element with no Type attribute, so its
			// absence means null.
			if (strType == null)
			{
				return default(T);
			}

			var objType = TypeEx.GetType(strType);
			// The named type must load, be assignable to T and be concrete, since an instance of
			// it is created next.
			if (objType == null || !typeof(T).IsAssignableFrom(objType) || objType.IsAbstract || objType.IsInterface)
			{
				throw new SerializationException($"Type \"{strType}\" of \"{strName}\" element is not a {typeof(T)} at {_ElementIndex} index");
			}

			// Activator.CreateInstance needs a public parameterless constructor on the stored
			// type.
			var objSelfDeserializable = (T)Activator.CreateInstance(objType);
			// The object reads its own fields from a fresh deserializer over this element's
			// children, leaving this instance positioned just after the element.
			objSelfDeserializable.Deserialize(new XDeserializer(xElement));
			return objSelfDeserializable;
		}

		/// <see cref="ISelfDeserializer.ReadCollection{T}(System.String,System.Func{System.Collections.Generic.ICollection{T}})"/>
		public ICollection<T> ReadCollection<T>(String strName, Func<ICollection<T>> fnCreateInstance)
			where T : ISelfSerializable
		{
			return ReadCollection<T>(strName, "Item", fnCreateInstance);
		}

		/// <see cref="ISelfDeserializer.ReadCollection{T}(System.String,System.String,System.Func{System.Collections.Generic.ICollection{T}})"/>
		public ICollection<T> ReadCollection<T>(String strName, String strItemName, Func<ICollection<T>> fnCreateInstance)
			where T : ISelfSerializable
		{
			// Entry.ReadValue<T> fits the ReadEntry delegate, so each item is read as a nested
			// self-serializable object.
			return ReadCollection<T>(strName, strItemName, fnCreateInstance, Entry.ReadValue<T>);
		}

		/// <see cref="ISelfDeserializer.ReadCollection{T}(System.String,System.Func{System.Collections.Generic.ICollection{T}},Torritix.Obviria.FrameworkCore.Serialization.ReadEntry{T})"/>
		public ICollection<T> ReadCollection<T>(String strName, Func<ICollection<T>> fnCreateInstance, ReadEntry<T> fnReadEntry)
		{
			return ReadCollection(strName, "Item", fnCreateInstance, fnReadEntry);
		}

		/// <see cref="ISelfDeserializer.ReadCollection{T}(System.String,System.String,System.Func{System.Collections.Generic.ICollection{T}},Torritix.Obviria.FrameworkCore.Serialization.ReadEntry{T})"/>
		public ICollection<T> ReadCollection<T>(String strName, String strItemName, Func<ICollection<T>> fnCreateInstance, ReadEntry<T> fnReadEntry)
		{
			var xElement = ReadNext(strName);
			var xAttribute = xElement.Attribute("Count");
			if (xAttribute != null)
			{
				// The Count attribute sets how many items are read. For Count 3 the item reader is
				// called three times on the nested deserializer, each call consuming one item
				// element.
				var iCount = (Int32)xAttribute;
				var objCollection = fnCreateInstance();
				var objElementDeserializer = new XDeserializer(xElement);
				for (var i = 0; i < iCount; i++)
				{
					objCollection.Add(fnReadEntry(objElementDeserializer, strItemName));
				}

				return objCollection;
			}

			// Collection does not exist so return null
			return null;
		}

		#endregion

		// IEnumerator
		private readonly IEnumerator<XElement> _ElementEnum;
		/// <summary>
		/// Counts the elements already matched, and is used only in error messages to show where
		/// reading stopped.
		/// </summary>
		private Int32 _ElementIndex;

		#region Helper Methods

		private T ReadPrimitive<T>(String strName)
		{
			var xElement = ReadNext(strName);

			// SingleOrDefault throws if the element holds more than one Null child.
			var xNullElement = xElement.Elements().SingleOrDefault(item => item.Name == "Null");
			// A Null marker yields default(T): null for String, but 0 or false for value types, so
			// a stored null is not distinguished from zero.
			if (xNullElement != null)
			{
				// Return .Net null value so that nullable types will function properly
				return default(T);
			}

			return (T)ConvertEx.ChangeType(xElement.Value, typeof(T));
		}

		private XElement ReadNext(String strName)
		{
			if (_ElementEnum.MoveNext())
			{
				if (_ElementEnum.Current == null)
				{
					throw new SerializationException($"Element is null when it is expected to be \"{strName}\" at {_ElementIndex} index");
				}

				// The element name must equal the requested name exactly. The enumerator has
				// already moved, so a mismatch leaves it past that element.
				if (_ElementEnum.Current.Name != strName)
				{
					throw new SerializationException($"Read \"{_ElementEnum.Current.Name}\" element does not match expected \"{strName}\" at {_ElementIndex} index");
				}

				_ElementIndex++;
				return _ElementEnum.Current;
			}

			throw new SerializationException($"Element is missing when trying to read \"{strName}\" property at {_ElementIndex} index");
		}

		#endregion
	}
}
