/*
 * Forwards each typed write or read to the given ISelfSerializer or ISelfDeserializer under the
 * given element name, so callers such as XSerializer and XDeserializer can pass these static
 * methods as WriteEntry and ReadEntry delegates. Each method makes only the single interface call,
 * so the format, null handling and ordering rules come from the implementation passed in. No
 * argument is checked here, and a null serializer or deserializer throws NullReferenceException on
 * the forwarded call.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
	/// <summary>
	/// Static class to assist in the serialization and deserialization of On-The-Wire data. Using
	/// this class additionally limits dependencies to just the actual types of data needing to be
	/// serialized.
	/// </summary>
	public static class Entry
	{
		#region Write Methods

		/// <see cref="ISelfSerializer.Write(System.String,System.Boolean)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Boolean bValue)
		{
			// With an XSerializer a Boolean is written as its ToString text, True or False.
			objSerializer.Write(strName, bValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Byte)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Byte btValue)
		{
			objSerializer.Write(strName, btValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Char)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Char cValue)
		{
			objSerializer.Write(strName, cValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.DateTime)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, DateTime sValue)
		{
			// With an XSerializer the value is written in the sortable "s" format, which keeps
			// whole seconds only and no time zone.
			objSerializer.Write(strName, sValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Decimal)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Decimal mValue)
		{
			objSerializer.Write(strName, mValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Double)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Double dValue)
		{
			// With an XSerializer the double is written with G17 so the text parses back to the
			// same value.
			objSerializer.Write(strName, dValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Int16)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Int16 shValue)
		{
			objSerializer.Write(strName, shValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Int32)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Int32 iValue)
		{
			objSerializer.Write(strName, iValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Int64)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Int64 lValue)
		{
			objSerializer.Write(strName, lValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.SByte)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, SByte sbValue)
		{
			objSerializer.Write(strName, sbValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Single)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Single fValue)
		{
			// XSerializer writes the single with the G16 format rather than G17.
			objSerializer.Write(strName, fValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.UInt16)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, UInt16 usValue)
		{
			objSerializer.Write(strName, usValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.UInt32)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, UInt32 uiValue)
		{
			objSerializer.Write(strName, uiValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.UInt64)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, UInt64 ulValue)
		{
			objSerializer.Write(strName, ulValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.String)"/>
		public static void Write(ISelfSerializer objSerializer, String strName, String strValue)
		{
			// XSerializer writes a null string as an empty child named Null, which XDeserializer
			// reads back as null.
			objSerializer.Write(strName, strValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,System.Byte[])"/>
		public static void Write(ISelfSerializer objSerializer, String strName, Byte[] btarrValue)
		{
			// With an XSerializer the bytes are hex-encoded, and a null array takes the same Null
			// marker path as a null string.
			objSerializer.Write(strName, btarrValue);
		}

		/// <see cref="ISelfSerializer.Write(System.String,ISelfSerializable)" />
		public static void Write(ISelfSerializer objSerializer, String strName, ISelfSerializable objSerializable)
		{
			// XSerializer.Write<T> reaches this overload through its item lambda. Each item
			// becomes an element whose Type attribute holds the object's qualified type name, or
			// an empty element when the item is null.
			objSerializer.Write(strName, objSerializable);
		}

		#endregion

		#region Read Methods

		/// <see cref="ISelfDeserializer.ReadBoolean"/>
		public static Boolean ReadBoolean(ISelfDeserializer objDeserializer, String strName)
		{
			// Reads must be made in the same order and with the same names as the writes, because
			// XDeserializer walks its child elements once and throws on a name mismatch.
			return objDeserializer.ReadBoolean(strName);
		}

		/// <see cref="ISelfDeserializer.ReadByte"/>
		public static Byte ReadByte(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadByte(strName);
		}

		/// <see cref="ISelfDeserializer.ReadChar"/>
		public static Char ReadChar(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadChar(strName);
		}

		/// <see cref="ISelfDeserializer.ReadDateTime"/>
		public static DateTime ReadDateTime(ISelfDeserializer objDeserializer, String strName)
		{
			// XDeserializer reads the stored text and applies DateTime.Parse to it.
			return objDeserializer.ReadDateTime(strName);
		}

		/// <see cref="ISelfDeserializer.ReadDecimal"/>
		public static Decimal ReadDecimal(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadDecimal(strName);
		}

		/// <see cref="ISelfDeserializer.ReadDouble"/>
		public static Double ReadDouble(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadDouble(strName);
		}

		/// <see cref="ISelfDeserializer.ReadInt16"/>
		public static Int16 ReadInt16(ISelfDeserializer objDeserializer, String strName)
		{
			// With an XDeserializer an element holding the Null marker yields default, so a null
			// read as Int16 comes back as 0.
			return objDeserializer.ReadInt16(strName);
		}

		/// <see cref="ISelfDeserializer.ReadInt32"/>
		public static Int32 ReadInt32(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadInt32(strName);
		}

		/// <see cref="ISelfDeserializer.ReadInt64"/>
		public static Int64 ReadInt64(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadInt64(strName);
		}

		/// <see cref="ISelfDeserializer.ReadSByte"/>
		public static SByte ReadSByte(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadSByte(strName);
		}

		/// <see cref="ISelfDeserializer.ReadSingle"/>
		public static Single ReadSingle(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadSingle(strName);
		}

		/// <see cref="ISelfDeserializer.ReadString"/>
		public static String ReadString(ISelfDeserializer objDeserializer, String strName)
		{
			// Returns null when the element holds the Null marker.
			return objDeserializer.ReadString(strName);
		}

		/// <see cref="ISelfDeserializer.ReadUInt16"/>
		public static UInt16 ReadUInt16(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadUInt16(strName);
		}

		/// <see cref="ISelfDeserializer.ReadUInt32"/>
		public static UInt32 ReadUInt32(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadUInt32(strName);
		}

		/// <see cref="ISelfDeserializer.ReadUInt64"/>
		public static UInt64 ReadUInt64(ISelfDeserializer objDeserializer, String strName)
		{
			return objDeserializer.ReadUInt64(strName);
		}

		/// <see cref="ISelfDeserializer.ReadBytes"/>
		public static Byte[] ReadBytes(ISelfDeserializer objDeserializer, String strName)
		{
			// With an XDeserializer the element text is hex-decoded, and a Null marker yields
			// null.
			return objDeserializer.ReadBytes(strName);
		}

		/// <see cref="ISelfDeserializer.ReadValue{T}"/>
		public static T ReadValue<T>(ISelfDeserializer objDeserializer, String strName)
			where T : ISelfSerializable
		{
			// Its signature matches the ReadEntry delegate, so XDeserializer.ReadCollection passes
			// this method to read each item. An element without a Type attribute yields
			// default(T).
			return objDeserializer.ReadValue<T>(strName);
		}

		#endregion
	}
}
