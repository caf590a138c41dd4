using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    ///     Defines methods and properties to represent a data source that can self constructs information.
    /// </summary>
    public interface ISelfDeserializer
    {
        /// <summary>
        ///     reads a <see cref="bool" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="bool" />.</returns>
        bool ReadBoolean(string strName);

        /// <summary>
        ///     reads a <see cref="byte" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName"> value name.</param>
        /// <returns>the value of specified <see cref="byte" />.</returns>
        byte ReadByte(string strName);

        /// <summary>
        ///     reads a <see cref="char" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="char" />.</returns>
        char ReadChar(string strName);

        /// <summary>
        ///     reads a <see cref="DateTime" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="DateTime" />.</returns>
        DateTime ReadDateTime(string strName);

        /// <summary>
        ///     reads a <see cref="decimal" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="decimal" />.</returns>
        decimal ReadDecimal(string strName);

        /// <summary>
        ///     reads a <see cref="double" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="double" />.</returns>
        double ReadDouble(string strName);

        /// <summary>
        ///     reads a <see cref="short" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="short" />.</returns>
        short ReadInt16(string strName);

        /// <summary>
        ///     reads a <see cref="int" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="int" />.</returns>
        int ReadInt32(string strName);

        /// <summary>
        ///     reads a <see cref="long" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="long" />.</returns>
        long ReadInt64(string strName);

        /// <summary>
        ///     reads a <see cref="sbyte" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="sbyte" />.</returns>
        sbyte ReadSByte(string strName);

        /// <summary>
        ///     reads a <see cref="float" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="float" />.</returns>
        float ReadSingle(string strName);

        /// <summary>
        ///     reads a <see cref="string" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="string" />.</returns>
        string ReadString(string strName);

        /// <summary>
        ///     reads a <see cref="ushort" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="ushort" />.</returns>
        ushort ReadUInt16(string strName);

        /// <summary>
        ///     reads a <see cref="uint" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="uint" />.</returns>
        uint ReadUInt32(string strName);

        /// <summary>
        ///     reads a <see cref="ulong" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">Value name.</param>
        /// <returns>the value of specified <see cref="ulong" />.</returns>
        ulong ReadUInt64(string strName);

        /// <summary>
        ///     reads a <see cref="T:byte[]" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <param name="strName">Value name.</param>
        /// <returns>the value of specified <see cref="T:byte[]" />.</returns>
        byte[] ReadBytes(string strName);

        /// <summary>
        ///     reads a <see cref="ISelfSerializable" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <seealso cref="ReadEntry{T}" />
        /// <typeparam name="T">
        ///     The type of the serializable value. This class must implement interface
        ///     <see cref="ISelfSerializable" />.
        /// </typeparam>
        /// <param name="strName">value name.</param>
        /// <returns>the value of specified <see cref="ISelfSerializable" />.</returns>
        T ReadValue<T>(string strName) where T : ISelfSerializable;

        /// <summary>
        ///     reads a collection of <see cref="ISelfSerializable" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <typeparam name="T">
        ///     The type of the serializable value. This class must implement interface
        ///     <see cref="ISelfSerializable" />.
        /// </typeparam>
        /// <param name="strName">item name.</param>
        /// <param name="fnCreateInstance">delegate creates a collection.</param>
        /// <returns>the collection of specified <see cref="ISelfSerializable" />.</returns>
        ICollection<T> ReadCollection<T>(string strName, Func<ICollection<T>> fnCreateInstance)
            where T : ISelfSerializable;

        /// <summary>
        ///     reads a collection of <see cref="ISelfSerializable" /> named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <typeparam name="T">
        ///     The type of the serializable value. This class must implement interface
        ///     <see cref="ISelfSerializable" />.
        /// </typeparam>
        /// <param name="strName">value name.</param>
        /// <param name="strItemName">item name in collection.</param>
        /// <param name="fnCreateInstance">delegate creates a collection.</param>
        /// <returns>the collection of specified <see cref="ISelfSerializable" />.</returns>
        ICollection<T> ReadCollection<T>(string strName, string strItemName, Func<ICollection<T>> fnCreateInstance)
            where T : ISelfSerializable;

        /// <summary>
        ///     reads a collection named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <typeparam name="T">The type of the collection item.</typeparam>
        /// <param name="strName">colection name.</param>
        /// <param name="fnCreateInstance">delegate creates a collection.</param>
        /// <param name="fnReadEntry">delegate reads an item.</param>
        /// <returns>the collection of specified type.</returns>
        ICollection<T> ReadCollection<T>(string strName, Func<ICollection<T>> fnCreateInstance, ReadEntry<T> fnReadEntry);

        /// <summary>
        ///     reads a collection named <paramref name="strName" /> from current instance.
        /// </summary>
        /// <typeparam name="T">The type of the collection item.</typeparam>
        /// <param name="strName">Colection name.</param>
        /// <param name="strItemName"> item name in collection.</param>
        /// <param name="fnCreateInstance">delegate creates collection.</param>
        /// <param name="fnReadEntry">delegate reads item.</param>
        /// <returns>the collection of specified type.</returns>
        ICollection<T> ReadCollection<T>(string strName, string strItemName, Func<ICollection<T>> fnCreateInstance, ReadEntry<T> fnReadEntry);
    }
}
