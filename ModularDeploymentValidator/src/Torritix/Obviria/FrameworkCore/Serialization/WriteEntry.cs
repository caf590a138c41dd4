namespace Torritix.Obviria.FrameworkCore.Serialization
{
    /// <summary>
    ///     Represents the method that writes an item named <paramref name="strName" /> into a serializer.
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    /// <param name="objSerializer">target to write into.</param>
    /// <param name="strName">item name.</param>
    /// <param name="varValue">value to write.</param>
    public delegate void WriteEntry<in T>(ISelfSerializer objSerializer, string strName, T varValue);
}
