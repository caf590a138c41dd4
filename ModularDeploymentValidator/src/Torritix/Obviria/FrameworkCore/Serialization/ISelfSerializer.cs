using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    ///     Defines methods and properties to represent a writable data source that can self formats information.
    /// </summary>
    public interface ISelfSerializer
    {
        /// <summary>
        ///     writes <paramref name="bValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="bValue">
        ///     value to write into serialized form.
        /// </param>
        void Write(string strName, bool bValue);

        /// <summary>
        ///     writes <paramref name="btValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="btValue">
        ///     value to write into serialized form.
        /// </param>
        void Write(string strName, byte btValue);

        /// <summary>
        ///     writes <paramref name="cValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName"> value name.</param>
        /// <param name="cValue">value to write into serialized form.</param>
        void Write(string strName, char cValue);

        /// <summary>
        ///     writes <paramref name="sValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">Value name.</param>
        /// <param name="sValue">value to write into serialized form.</param>
        void Write(string strName, System.DateTime sValue);

        /// <summary>
        ///     writes <paramref name="mValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">Value name.</param>
        /// <param name="mValue">value to write into serialized form.</param>
        void Write(string strName, decimal mValue);

        /// <summary>
        ///     writes <paramref name="dValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">Value name.</param>
        /// <param name="dValue"> value to write into serialized form.</param>
        void Write(string strName, double dValue);

        /// <summary>
        ///     writes <paramref name="shValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName"> value name.</param>
        /// <param name="shValue">value to write into serialized form.</param>
        void Write(string strName, short shValue);

        /// <summary>
        ///     writes <paramref name="iValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="iValue">value to write into serialized form.</param>
        void Write(string strName, int iValue);

        /// <summary>
        ///     writes <paramref name="lValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="lValue">value to write into serialized form.</param>
        void Write(string strName, long lValue);

        /// <summary>
        ///     writes <paramref name="sbValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="sbValue">
        ///     value to write into serialized form.
        /// </param>
        void Write(string strName, sbyte sbValue);

        /// <summary>
        ///     writes <paramref name="fValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">
        ///     Value name.
        /// </param>
        /// <param name="fValue">
        ///     value to write into serialized form.
        /// </param>
        void Write(string strName, float fValue);

        /// <summary>
        ///     writes <paramref name="usValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="usValue">value to write into serialized form.</param>
        void Write(string strName, ushort usValue);

        /// <summary>
        ///     writes <paramref name="uiValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="uiValue">
        ///     value to write into serialized form.
        /// </param>
        void Write(string strName, uint uiValue);

        /// <summary>
        ///     writes <paramref name="ulValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="ulValue">
        ///     value to write into serialized form.
        /// </param>
        void Write(string strName, ulong ulValue);

        /// <summary>
        ///     writes <paramref name="strValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="strValue">value to write into serialized form.</param>
        void Write(string strName, string strValue);

        /// <summary>
        ///     writes <paramref name="btarrValue" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <param name="strName">value name.</param>
        /// <param name="btarrValue">value to write into serialized form.</param>
        void Write(string strName, byte[] btarrValue);

        /// <summary>
        ///     writes <paramref name="objSerializable" /> into current instance, tagged with <paramref name="strName" />.
        /// </summary>
        /// <seealso cref="WriteEntry{T}" />
        /// <param name="strName">Value name.</param>
        /// <param name="objSerializable">value to write into serialized form.</param>
        void Write(string strName, ISelfSerializable objSerializable);

        /// <summary>
        ///     writes a collection <paramref name="objSerializableList" /> into current instance, tagged with
        ///     <paramref name="strName" />.
        /// </summary>
        /// <typeparam name="T">The type of the collection item.</typeparam>
        /// <param name="strName">value name.</param>
        /// <param name="objSerializableList">value to write into serialized form.</param>
        void Write<T>(string strName, ICollection<T> objSerializableList) where T : ISelfSerializable;

        /// <summary>
        ///     writes a collection <paramref name="objSerializableList" /> into current instance, tagged with
        ///     <paramref name="strName" />.
        /// </summary>
        /// <typeparam name="T">The type of the collection item.</typeparam>
        /// <param name="strName">value name.</param>
        /// <param name="strItemName">item name.</param>
        /// <param name="objSerializableList">value to write into serialized form.</param>
        void Write<T>(string strName, string strItemName, ICollection<T> objSerializableList) where T : ISelfSerializable;

        /// <summary>
        ///     writes a collection <paramref name="objSerializableList" /> into current instance, tagged with
        ///     <paramref name="strName" />.
        /// </summary>
        /// <seealso cref="WriteEntry{T}" />
        /// <typeparam name="T">
        ///     The type of the list item.
        /// </typeparam>
        /// <param name="strName">value name.</param>
        /// <param name="objSerializableList">value to write into serialized form.</param>
        /// <param name="fnWriteEntry">delegate to write item.</param>
        void Write<T>(string strName, ICollection<T> objSerializableList, WriteEntry<T> fnWriteEntry);

        /// <summary>
        ///     writes a collection <paramref name="objSerializableList" /> into current instance, tagged with
        ///     <paramref name="strName" />.
        /// </summary>
        /// <seealso cref="WriteEntry{T}" />
        /// <typeparam name="T">The type of the list item.</typeparam>
        /// <param name="strName">value name.</param>
        /// <param name="strItemName">item name.</param>
        /// <param name="objSerializableList">value to write into serialized form.</param>
        /// <param name="fnWriteEntry">delegate to write item.</param>
        void Write<T>(string strName, string strItemName, ICollection<T> objSerializableList, WriteEntry<T> fnWriteEntry);
    }
}
