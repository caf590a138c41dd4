/*
 * Writes values into a binary stream in the layout BinaryDeserializer reads back; the name
 * arguments are not written, so only the order of writes identifies a field. Strings and byte
 * arrays go out as an Int32 length followed by the bytes, with -1 standing for null. An object
 * writes a presence flag, then its type name, then whatever its own Serialize writes through this
 * same instance, so nested objects share one stream. A collection writes a count followed by one
 * entry per item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    public class BinarySerializer : ISelfSerializer
    {
        private readonly BinaryWriter _Writer;

        public BinarySerializer(Stream objStream)
        {
            // The stream is left open for the caller; UTF8 also governs char values and the
            // type-name strings.
            _Writer = new BinaryWriter(objStream, Encoding.UTF8, true);
        }

        public void Write(string strName, bool bValue)
        {
            _Writer.Write(bValue);
        }

        public void Write(string strName, byte btValue)
        {
            _Writer.Write(btValue);
        }

        public void Write(string strName, char cValue)
        {
            _Writer.Write(cValue);
        }

        public void Write(string strName, DateTime sValue)
        {
            // Only Ticks is stored, as an Int64; DateTime.Kind is not written.
            _Writer.Write(sValue.Ticks);
        }

        public void Write(string strName, decimal mValue)
        {
            _Writer.Write(mValue);
        }

        public void Write(string strName, double dValue)
        {
            _Writer.Write(dValue);
        }

        public void Write(string strName, short shValue)
        {
            _Writer.Write(shValue);
        }

        public void Write(string strName, int iValue)
        {
            _Writer.Write(iValue);
        }

        public void Write(string strName, long lValue)
        {
            _Writer.Write(lValue);
        }

        public void Write(string strName, sbyte sbValue)
        {
            _Writer.Write(sbValue);
        }

        public void Write(string strName, float fValue)
        {
            _Writer.Write(fValue);
        }

        public void Write(string strName, ushort usValue)
        {
            _Writer.Write(usValue);
        }

        public void Write(string strName, uint uiValue)
        {
            _Writer.Write(uiValue);
        }

        public void Write(string strName, ulong ulValue)
        {
            _Writer.Write(ulValue);
        }

        public void Write(string strName, string strValue)
        {
            // This goes through the byte-array overload to get the Int32 prefix; for example, "hé"
            // encodes to 3 bytes, so 03 00 00 00 is written followed by those bytes.
            Write(strName, (strValue != null) ? Encoding.UTF8.GetBytes(strValue) : null);
        }

        public void Write(string strName, byte[] btarrValue)
        {
            if (btarrValue != null)
            {
                _Writer.Write(btarrValue.Length);
                // An empty array writes only the 0 prefix, which the reader turns back into an
                // empty array rather than null.
                if (btarrValue.Length > 0)
                {
                    _Writer.Write(btarrValue);
                }
            }
            else
            {
                _Writer.Write(-1);
            }
        }

        public void Write(string strName, ISelfSerializable objSerializable)
        {
            if (objSerializable != null)
            {
                _Writer.Write(true);
                // The type name is written with BinaryWriter's 7-bit length prefix, not the Int32
                // prefix used for string values, because ReadValue reads it with
                // BinaryReader.ReadString.
                _Writer.Write(objSerializable.GetType().GetAssemblyQualifiedNameCached());
                objSerializable.Serialize(this);
            }
            else
            {
                _Writer.Write(false);
            }
        }

        public void Write<T>(string strName, ICollection<T> objSerializableList)
            where T : ISelfSerializable
        {
            Write(strName, "Item", objSerializableList);
        }

        public void Write<T>(string strName, string strItemName, ICollection<T> objSerializableList)
            where T : ISelfSerializable
        {
            Write(strName, strItemName, objSerializableList, (serializer, name, value) => Entry.Write(serializer, name, value));
        }

        public void Write<T>(string strName, ICollection<T> objSerializableList, WriteEntry<T> fnWriteEntry)
        {
            Write(strName, "Item", objSerializableList, fnWriteEntry);
        }

        public void Write<T>(string strName, string strItemName, ICollection<T> objSerializableList, WriteEntry<T> fnWriteEntry)
        {
            if (objSerializableList != null)
            {
                // The count is written before enumerating, so the collection must yield exactly
                // Count items; otherwise the reader reads the wrong number of entries.
                _Writer.Write(objSerializableList.Count);
                foreach (var item in objSerializableList)
                {
                    fnWriteEntry(this, strItemName, item);
                }
            }
            else
            {
                _Writer.Write(-1);
            }
        }
    }
}
