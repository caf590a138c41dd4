/*
 * Reads values back from a binary stream in the layout and order that BinarySerializer writes
 * them. The name arguments are not read from the stream, so values are matched purely by position,
 * and a reader must call the methods in the same sequence the writer used. Strings and byte arrays
 * share an Int32 length prefix. A nested object carries a presence flag and a type name, and then
 * its own Deserialize is called with this same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Torritix.Obviria.FrameworkCore.Reflection;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    public class BinaryDeserializer : ISelfDeserializer
    {
        private readonly BinaryReader _Reader;

        public BinaryDeserializer(Stream objStream)
        {
            // UTF8 must match the writer because it decodes ReadChar and the type names in
            // ReadValue; leaveOpen is true, so the caller keeps ownership of the stream.
            _Reader = new BinaryReader(objStream, Encoding.UTF8, true);
        }

        public bool ReadBoolean(string strName)
        {
            return _Reader.ReadBoolean();
        }

        public byte ReadByte(string strName)
        {
            return _Reader.ReadByte();
        }

        public char ReadChar(string strName)
        {
            return _Reader.ReadChar();
        }

        public DateTime ReadDateTime(string strName)
        {
            // Only ticks are stored, so the result has DateTimeKind.Unspecified whatever kind was
            // written.
            return new DateTime(_Reader.ReadInt64());
        }

        public decimal ReadDecimal(string strName)
        {
            return _Reader.ReadDecimal();
        }

        public double ReadDouble(string strName)
        {
            return _Reader.ReadDouble();
        }

        public short ReadInt16(string strName)
        {
            return _Reader.ReadInt16();
        }

        public int ReadInt32(string strName)
        {
            return _Reader.ReadInt32();
        }

        public long ReadInt64(string strName)
        {
            return _Reader.ReadInt64();
        }

        public sbyte ReadSByte(string strName)
        {
            return _Reader.ReadSByte();
        }

        public float ReadSingle(string strName)
        {
            return _Reader.ReadSingle();
        }

        public string ReadString(string strName)
        {
            // Reads the Int32-prefixed form the serializer writes for strings, not
            // BinaryReader.ReadString's 7-bit prefix; a null array gives null and an empty one
            // gives "".
            var btarrData = ReadBytes(strName);
            return (btarrData != null) ? Encoding.UTF8.GetString(btarrData, 0, btarrData.Length) : null;
        }

        public ushort ReadUInt16(string strName)
        {
            return _Reader.ReadUInt16();
        }

        public uint ReadUInt32(string strName)
        {
            return _Reader.ReadUInt32();
        }

        public ulong ReadUInt64(string strName)
        {
            return _Reader.ReadUInt64();
        }

        public byte[] ReadBytes(string strName)
        {
            int iCount = _Reader.ReadInt32();
            // Any negative count gives null (the writer uses -1), and zero gives an empty array
            // without reading further; for example, prefix 3 reads the next three bytes.
            return (iCount >= 0) ? ((iCount > 0) ? _Reader.ReadBytes(iCount) : new byte[0]) : null;
        }

        public T ReadValue<T>(string strName)
            where T : ISelfSerializable
        {
            // The flag is false when the writer was given null; then nothing else follows and
            // default(T) is returned.
            if (_Reader.ReadBoolean())
            {
                // The type name uses BinaryReader's own 7-bit length-prefixed string, matching
                // BinaryWriter.Write(string) on the writing side.
                string strTypeName = _Reader.ReadString();
                var objType = TypeEx.GetType(strTypeName);
                if (objType == null)
                {
                    throw new SerializationException($"Unable to instantiate '{strTypeName}' type for deserialization");
                }

                // This check runs before CreateInstance, so a resolved type that T cannot hold is
                // never constructed here.
                if (!typeof(T).IsAssignableFrom(objType))
                {
                    throw new SerializationException($"Type '{strTypeName}' is not allowed for deserialization");
                }

                var objValue = (T)ActivatorEx.CreateInstance(objType);
                // The object reads its own fields from this same reader, so nested values continue
                // at the current stream position.
                objValue.Deserialize(this);
                return objValue;
            }

            return default;
        }

        public ICollection<T> ReadCollection<T>(string strName, Func<ICollection<T>> fnCreateInstance)
            where T : ISelfSerializable
        {
            return ReadCollection(strName, $"Item", fnCreateInstance);
        }

        public ICollection<T> ReadCollection<T>(string strName, string strItemName, Func<ICollection<T>> fnCreateInstance)
            where T : ISelfSerializable
        {
            return ReadCollection(strName, strItemName, fnCreateInstance, Entry.ReadValue<T>);
        }

        public ICollection<T> ReadCollection<T>(string strName, Func<ICollection<T>> fnCreateInstance, ReadEntry<T> fnReadEntry)
        {
            return ReadCollection(strName, $"Item", fnCreateInstance, fnReadEntry);
        }

        public ICollection<T> ReadCollection<T>(string strName, string strItemName, Func<ICollection<T>> fnCreateInstance, ReadEntry<T> fnReadEntry)
        {
            // A negative count yields null without calling fnCreateInstance; otherwise fnReadEntry
            // runs count times in order, e.g. a count of 2 adds two entries, each read under
            // strItemName.
            int iCount = _Reader.ReadInt32();
            if (iCount >= 0)
            {
                var objCollection = fnCreateInstance();
                for (int iCtr = 0; iCtr < iCount; iCtr++)
                {
                    objCollection.Add(fnReadEntry(this, strItemName));
                }

                return objCollection;
            }

            return null;
        }
    }
}
